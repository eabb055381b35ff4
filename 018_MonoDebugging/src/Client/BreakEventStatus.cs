/*
 * Binding states of a break event, numbered from one.
 */
namespace Mono.Debugging.Client
{
  public enum BreakEventStatus : int
  {
    Disconnected = 1,
    NotBound = 2,
    Bound = 3,
    Invalid = 4,
    BindError = 5,
    ExternalCodeDisabled = 6,
  }
}
