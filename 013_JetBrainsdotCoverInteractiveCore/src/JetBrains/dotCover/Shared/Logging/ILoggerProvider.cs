/*
 * Hands out a logger for a named category.
 */
using JetBrains.Util;

namespace JetBrains.dotCover.Shared.Logging
{
  public interface ILoggerProvider
  {
    ILogger GetLogger(string category);
  }
}
