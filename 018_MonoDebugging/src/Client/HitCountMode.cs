/*
 * Comparisons a hit count can be checked against, including multiples of a value.
 */
namespace Mono.Debugging.Client
{
  public enum HitCountMode
  {
    None,
    LessThan,
    LessThanOrEqualTo,
    EqualTo,
    GreaterThan,
    GreaterThanOrEqualTo,
    MultipleOf
  }
}
