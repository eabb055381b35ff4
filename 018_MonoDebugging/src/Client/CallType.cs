/*
 * Kinds of call frame: normal, native or hidden.
 */
namespace Mono.Debugging.Client
{
  public enum CallType
  {
    Normal,
    Native,
    Hidden
  }
}
