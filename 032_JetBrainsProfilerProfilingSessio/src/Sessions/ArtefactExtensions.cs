using System;
using System.IO;
using System.Linq;
using JetBrains.UI.Icons;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Info;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public static class ArtefactExtensions
  {
    private static readonly string[] ourRuntimeHosts = {"dotnet", "mono", "mono-sgen", "mono-sgen64"};

    /// <summary>The application a snapshot is of.</summary>
    public static string GetApplicationName(this IArtefact artefact) =>
      GetApplicationName(artefact.ProcessName, artefact.ParentSession, artefact.CommandLine);

    /// <summary>
    /// The process's name, except for a runtime's host (dotnet, mono): then the name of the program it runs, the first
    /// argument of the command line that is no option; the session's process name when the command line has none.
    /// </summary>
    public static string GetApplicationName(string processName, SessionData session, string commandLine)
    {
      var name = Path.GetFileNameWithoutExtension(processName ?? session?.ProcessName ?? "");
      if (!ourRuntimeHosts.Contains(name, StringComparer.OrdinalIgnoreCase))
        return name;
      var program = (commandLine ?? "").Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries).Skip(1)
        .Select(a => a.Trim('"')).FirstOrDefault(a => !a.StartsWith("-"));
      return program != null ? Path.GetFileNameWithoutExtension(program) : session?.ProcessName ?? name;
    }

    /// <summary>The snapshot file's size; 0 when it is gone.</summary>
    public static long CalculateSize(this IArtefact artefact) =>
      File.Exists(artefact.Path.FullPath) ? new FileInfo(artefact.Path.FullPath).Length : 0;

    /// <summary>Deletes the snapshot and takes it off its session.</summary>
    public static bool TryDeleteAndUpdateParentSession(this IArtefact artefact)
    {
      if (!artefact.TryDelete())
        return false;
      if (artefact is Artefact own)
        own.ParentSession?.Remove(own);
      return true;
    }

    /// <summary>"Timeline", or the performance profile's kind: "Sampling", "Tracing" or "Line-by-line".</summary>
    public static string GetProfilingTypeString(this SessionData session)
    {
      var configuration = session.Configuration;
      if (configuration.ProfilingType == ProfilingType.Timeline)
        return "Timeline";
      if (configuration.ProfileConfiguration?.Info is PerformanceInfo info)
        return info.MeterKind == MeterKind.Preset__Depth ? "Tracing" : "Sampling";
      return "Performance";
    }

    /// <summary>The small icon of the kind of application the session profiled.</summary>
    public static IconId GetSmallAppTypeIcon(this SessionConfiguration configuration)
    {
      switch (configuration.ProfileConfiguration?.Argument)
      {
        case CoreClrArgument _:
          return AppTypeIconId.CoreClr;
        case MonoArgument _:
          return AppTypeIconId.Mono;
        case UnityArgument _:
          return AppTypeIconId.Unity;
        case IISExpressArgument _:
          return AppTypeIconId.Web;
        default:
          return AppTypeIconId.Standalone;
      }
    }
  }

  /// <summary>The icons of the kinds of profiled application, by name.</summary>
  public sealed class AppTypeIconId : IconId
  {
    public static readonly AppTypeIconId Standalone = new AppTypeIconId("AppStandalone");
    public static readonly AppTypeIconId CoreClr = new AppTypeIconId("AppCoreClr");
    public static readonly AppTypeIconId Mono = new AppTypeIconId("AppMono");
    public static readonly AppTypeIconId Unity = new AppTypeIconId("AppUnity");
    public static readonly AppTypeIconId Web = new AppTypeIconId("AppWeb");

    private readonly string myName;

    private AppTypeIconId(string name)
    {
      myName = name;
    }

    public override string ToString() => myName;
  }
}
