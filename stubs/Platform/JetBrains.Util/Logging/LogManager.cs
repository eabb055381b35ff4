// Stand-in for the maker's logging library (JetBrains.Util.Logging.LogManager): the process-wide log
// configuration and the listeners that receive every logger's messages. Plain in one point: a configuration file
// is not read (its format is not known here), so loggers keep the listeners that the code attaches.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.Util.Logging
{
  public class LogManager
  {
    public static LogManager Instance { get; } = new LogManager();

    private LogManager()
    {
    }

    /// <summary>The configurations given here hold no listeners, so there is nothing to apply.</summary>
    public void SetConfig(LogConfigModel config, bool omnipresentOnly)
    {
    }

    /// <summary>Plain: the configuration file is not read.</summary>
    public void Initialize(FileSystemPath configFile)
    {
    }

    /// <summary>Applies the change to the configuration while the lifetime lives; the description is logged.</summary>
    public void ApplyTransformation(Lifetime lifetime, string description, LogConfigTransformation transformation)
    {
      Logger.GetLogger(typeof(LogManager)).Verbose(description);
      transformation.Apply(lifetime);
    }

    /// <summary>Passes every logger's messages up to the level to the listener while the lifetime lives; the loggers
    /// pass on messages up to that level for that time.</summary>
    public void AddOmnipresentLogger(Lifetime lifetime, ILogListener listener, LoggingLevel level)
    {
      var filter = new LevelFilter(listener, level);
      var previousLevel = Logger.Level;
      if (level > previousLevel)
        Logger.Level = level;
      Logger.AttachListener(filter);
      lifetime.OnTermination(() =>
      {
        Logger.DetachListener(filter);
        Logger.Level = previousLevel;
        (listener as IDisposable)?.Dispose();
      });
    }

    private sealed class LevelFilter : ILogListener
    {
      private readonly ILogListener myListener;
      private readonly LoggingLevel myLevel;

      public LevelFilter(ILogListener listener, LoggingLevel level)
      {
        myListener = listener;
        myLevel = level;
      }

      public void Write(ILogger logger, LoggingLevel level, string message, Exception exception)
      {
        if (level <= myLevel)
          myListener.Write(logger, level, message, exception);
      }
    }
  }

  /// <summary>The log configuration: which listeners get which categories. The default one adds none.</summary>
  public class LogConfigModel
  {
  }

  /// <summary>A log configuration read from the XML configuration file.</summary>
  public class XmlLogConfigModel : LogConfigModel
  {
  }
}
