// Stand-in for the maker's ETW collector host (JetBrains.Etw.EtwFiles, JetBrains.Etw.ControllerApi.ProcessElevatorApi,
// JetBrains.Etw.EtwControllerApi): the native collector files and the launch of the elevated host that collects ETW
// events, which exist on Windows only and are not rebuilt. Plain: the files are named where an installation would
// put them, and launching the host reports through the error callback that it cannot be started here, unless a
// program that plays the host on this machine is set (LocalHost).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JetBrains.Etw.EtwControllerApi;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.Etw
{
  public static class EtwFiles
  {
    public enum Marker
    {
      CollectorHostExe,
      DorsanexEtwDll
    }

    /// <summary>The collector files for the architecture: folder, file name, and what the file is.</summary>
    public static IList<Tuple<FileSystemPath, string, Marker>> GetDorsanexFiles(Architecture architecture, bool isDebug, bool isCheckedBuild)
    {
      var folder = FileSystemPath.Parse(AppDomain.CurrentDomain.BaseDirectory) / ("etw." + architecture.ToString().ToLowerInvariant());
      return new List<Tuple<FileSystemPath, string, Marker>>
      {
        Tuple.Create(folder, "JetBrains.Etw.Collector.Host.exe", Marker.CollectorHostExe),
        Tuple.Create(folder, "JetBrains.Dorsanex.Etw.dll", Marker.DorsanexEtwDll)
      };
    }
  }
}

namespace JetBrains.Etw.EtwControllerApi
{
  public enum HostLaunchMode
  {
    Elevated
  }

  [Flags]
  public enum HostDeleteOptions
  {
    None = 0
  }
}

namespace JetBrains.Etw.ControllerApi
{
  /// <summary>The launched collector host, reached through its named pipe.</summary>
  public interface IProcessElevatorController
  {
    string PipeName { get; }
  }

  public static class ProcessElevatorApi
  {
    /// <summary>
    /// A collector host that runs on this machine in place of the elevated one, where a program plays it (as the
    /// allocation-analysis example does): given the host's lifetime, it serves its pipe and returns the pipe's name.
    /// Unset, launching fails as the file comment says.
    /// </summary>
    public static Func<Lifetime, string> LocalHost { get; set; }

    public static IProcessElevatorController Create(Lifetime lifetime, Action<string, uint> onError, bool waitForHost,
      HostLaunchMode launchMode, HostDeleteOptions deleteOptions, FileSystemPath hostExe, FileSystemPath module,
      string arguments, string title, string description, string workingDirectory)
    {
      if (LocalHost != null)
        return new Controller(LocalHost(lifetime));
      onError($"The elevated collector host {hostExe.Name} can't be started: it needs Windows ETW and the collector installation", 0x32 /* ERROR_NOT_SUPPORTED */);
      return null;
    }

    private sealed class Controller : IProcessElevatorController
    {
      public Controller(string pipeName)
      {
        PipeName = pipeName;
      }

      public string PipeName { get; }
    }
  }
}

namespace JetBrains.Util
{
  public static class ProcessorUtil
  {
    public static Architecture Architecture => RuntimeInformation.ProcessArchitecture;
  }
}
