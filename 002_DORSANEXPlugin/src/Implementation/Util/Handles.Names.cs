/*
 * The part of Handles that takes random name strings from the ETW streaming handle factory.
 */
namespace DORSANEX.Plugin.Implementation.Util
{
  public static partial class Handles
  {
    private static string GenerateRandomString() => Etw.StreamingHandleFactory.GenerateRandomString();
  }
}
