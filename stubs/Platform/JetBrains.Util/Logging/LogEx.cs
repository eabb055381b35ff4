// Stand-in for the maker's logging library (JetBrains.Util.Logging.LogEx): an assertion that is logged, not thrown.
namespace JetBrains.Util.Logging
{
  public static class LogEx
  {
    public static void Assert(ILogger logger, bool condition, string message)
    {
      if (!condition) logger.Error("Assertion failed: " + message);
    }
  }
}
