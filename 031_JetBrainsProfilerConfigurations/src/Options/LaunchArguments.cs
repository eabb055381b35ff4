using JetBrains.Profiler.Configuration.Argument;

namespace JetBrains.Profiler.Windows.Argument
{
  public partial class StandaloneArgument
  {
    /// <summary>Whether the program gets a console window of its own.</summary>
    public bool UseExternalConsole { get; set; }
  }

  public partial class CoreClrArgument
  {
    public string FileName { get; set; }
    public string Arguments { get; set; }
    public string WorkingDirectory { get; set; }
    public bool UseExternalConsole { get; set; }

    /// <summary>Whether a browser is opened at <see cref="RunBrowserArgument"/> once the program runs.</summary>
    public bool RunBrowser { get; set; }
    public string RunBrowserArgument { get; set; }
  }

  public partial class MonoArgument
  {
    public string FileName { get; set; }
    public string Arguments { get; set; }
    public string WorkingDirectory { get; set; }
    public bool UseExternalConsole { get; set; }

    /// <summary>The mono executable to run the program with; null for the one found on the path.</summary>
    public string MonoRuntimePath { get; set; }
  }

  public partial class UnityArgument
  {
    public string FileName { get; set; }
    public string Arguments { get; set; }
    public string WorkingDirectory { get; set; }
    public bool UseExternalConsole { get; set; }
    public string MonoRuntimePath { get; set; }
  }

  /// <summary>A running process to attach to, with the runtime found in it.</summary>
  public class AttachArgument : IArgument
  {
    public int ProcessId { get; set; }
    public ClrEngine RuntimeType { get; set; }
    public string RuntimeVersion { get; set; }
    public string DisplayName { get; set; }

    public IArgument Clone() => (IArgument) MemberwiseClone();
  }

  /// <summary>A web site to run under IIS Express.</summary>
  public class IISExpressArgument : IArgument
  {
    public string FileName { get; set; }

    /// <summary>IIS Express's arguments other than its configuration file: the site, its application pool.</summary>
    public string SiteArgument { get; set; }

    public string ConfigPath { get; set; }
    public string Url { get; set; }
    public bool RunBrowser { get; set; }
    public string RunBrowserArgument { get; set; }

    public IArgument Clone() => (IArgument) MemberwiseClone();
  }
}
