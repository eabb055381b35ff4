// Stand-in for the maker's logging library (JetBrains.Util.Logging.LogConfig): changes of the log configuration
// that LogManager.ApplyTransformation applies for a lifetime.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.Util.Logging
{
  public sealed class LogConfigTransformation
  {
    private readonly Action<Lifetime> myApply;

    public LogConfigTransformation(Action<Lifetime> apply)
    {
      myApply = apply;
    }

    public void Apply(Lifetime lifetime) => myApply(lifetime);
  }

  public static class LogConfig
  {
    /// <summary>The loggers of the categories (and of their sub-categories) pass on messages up to the level at
    /// least.</summary>
    public static LogConfigTransformation SetLevelAtLeast(LoggingLevel level, params string[] categories) => new LogConfigTransformation(lifetime =>
    {
      foreach (var category in categories)
        Logger.SetCategoryLevel(lifetime, category, level);
    });
  }
}
