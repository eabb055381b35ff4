/*
 * Classifies code as user code, external code, or not determined.
 */
namespace Mono.Debugging.Client
{
  public enum ExternalCodeInfo
  {
    UserCode = 0,
    ExternalCode = 1,
    Unsure = 2,
  }
}
