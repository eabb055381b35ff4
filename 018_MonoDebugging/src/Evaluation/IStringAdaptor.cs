/*
 * Exposes a debuggee string's full value, its length and substrings by index and length.
 */
namespace Mono.Debugging.Evaluation
{
  public interface IStringAdaptor
  {
    string Value { get; }
    int Length { get; }
    string Substring(int index, int length);
  }
}
