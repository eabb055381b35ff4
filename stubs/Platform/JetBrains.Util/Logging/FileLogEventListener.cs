// Stand-in for the maker's logging library (JetBrains.Util.Logging.FileLogEventListener): appends log messages to
// a file, one line each.
using System;
using System.IO;

namespace JetBrains.Util.Logging
{
  public class FileLogEventListener : ILogListener, IDisposable
  {
    private readonly object myLock = new object();
    private readonly StreamWriter myWriter;

    /// <summary>An exclusive listener keeps other processes from writing the file while it is open.</summary>
    public FileLogEventListener(FileSystemPath path, bool exclusive, string header = null)
    {
      path.Directory.CreateDirectory();
      var stream = new FileStream(path.FullPath, FileMode.Append, FileAccess.Write, exclusive ? FileShare.Read : FileShare.ReadWrite);
      myWriter = new StreamWriter(stream) { AutoFlush = true };
      if (header != null)
        myWriter.WriteLine(header);
    }

    /// <summary>The file is named by a pattern: {env.NAME} is the environment variable NAME, {pname} the name of
    /// this process, {date} today's date (yyyy-MM-dd).</summary>
    public FileLogEventListener(string pathPattern, bool exclusive) : this(FileSystemPath.Parse(ExpandPathPattern(pathPattern)), exclusive)
    {
    }

    private static string ExpandPathPattern(string pattern) =>
      System.Text.RegularExpressions.Regex.Replace(pattern, @"\{(env\.[^}]+|pname|date)\}", match =>
      {
        var name = match.Groups[1].Value;
        if (name == "pname") return System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        if (name == "date") return DateTime.Now.ToString("yyyy-MM-dd");
        return Environment.GetEnvironmentVariable(name.Substring(4)) ?? "";
      });

    /// <summary>When set, each message is written as the layout makes it.</summary>
    public PatternLayout Layout { get; set; }

    public void Write(ILogger logger, LoggingLevel level, string message, Exception exception)
    {
      if (Layout != null)
      {
        var text = Layout.Format(DateTime.Now, level, logger.Category, message) + (exception == null ? "" : exception + Environment.NewLine);
        lock (myLock)
          myWriter.Write(text);
        return;
      }
      lock (myLock)
        myWriter.WriteLine("{0:HH:mm:ss.fff} |{1}| {2,-16}| {3}{4}", DateTime.Now, level.ToString()[0], logger.Category, message,
          exception == null ? "" : Environment.NewLine + exception);
    }

    public void Dispose()
    {
      lock (myLock)
        myWriter.Dispose();
    }
  }
}
