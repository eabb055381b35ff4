// Stand-in for the IDE front end's protocol model of the performance profiler (JetBrains.Rider.Model records and
// enums that the front end and the profiler's back end exchange). Plain: a record keeps what it is given.
using System;
using System.Collections.Generic;

namespace JetBrains.Rider.Model
{
  /// <summary>
  /// None of these records overrides Equals or GetHashCode, so two records with equal fields are
  /// equal only when they are the same object, and none has Read or Write delegates. The protocol's
  /// generated data classes compare field by field, and their ToString prints every field, where
  /// these print only a few.
  /// </summary>
  public enum RunnableProjectKind
  {
    None,
    Console,
    DotNetCoreApplication,
    IisExpress,
  }

  public enum ProfilerCoreCommand
  {
    ApiConnect,
    ApiDisconnect,
    ApiForceDisconnect,
    ApiPause,
    ApiResume,
    ApiKill,
    ApiRefresh,
    CloseTargetApplication,
    DropSnapshot,
    FinishAll,
  }

  public class OsAndRuntime
  {
    public OsAndRuntime(Os os, Runtime runtime)
    {
      Os = os;
      Runtime = runtime;
    }

    public Os Os { get; }
    public Runtime Runtime { get; }

    public override string ToString() => Os + "/" + Runtime;
  }

  public class EnvironmentVariable
  {
    public EnvironmentVariable(string key, string value)
    {
      Key = key;
      Value = value;
    }

    public string Key { get; }
    public string Value { get; }
  }

  /// <summary>What the front end knows of the run configuration's project.</summary>
  public class ProjectProperties
  {
    public ProjectProperties(RunnableProjectKind runnableProjectKind, string targetFramework, bool runBrowser, string url)
    {
      RunnableProjectKind = runnableProjectKind;
      TargetFramework = targetFramework;
      RunBrowser = runBrowser;
      Url = url;
    }

    public RunnableProjectKind RunnableProjectKind { get; }
    public string TargetFramework { get; }
    public bool RunBrowser { get; }
    public string Url { get; }
  }

  /// <summary>Profile the program of a run configuration.</summary>
  public class DotTraceProfileRequest
  {
    public DotTraceProfileRequest(string path, string arguments, string workDir, bool useExternalConsole, List<EnvironmentVariable> environmentVariables,
      ProjectProperties projectProperties)
    {
      Path = path;
      Arguments = arguments;
      WorkDir = workDir;
      UseExternalConsole = useExternalConsole;
      EnvironmentVariables = environmentVariables;
      ProjectProperties = projectProperties;
    }

    public string Path { get; }
    public string Arguments { get; }
    public string WorkDir { get; }
    public bool UseExternalConsole { get; }
    public List<EnvironmentVariable> EnvironmentVariables { get; }

    /// <summary>Null when the run configuration has no project.</summary>
    public ProjectProperties ProjectProperties { get; }

    public override string ToString() => "ProfileRequest " + Path;
  }

  /// <summary>Profile the Unity editor; Pid is the running editor's, if any.</summary>
  public class DotTraceUnityProfileRequest
  {
    public DotTraceUnityProfileRequest(string version, int? pid, string heuristicPath, string arguments)
    {
      Version = version;
      Pid = pid;
      HeuristicPath = heuristicPath;
      Arguments = arguments;
    }

    public string Version { get; }
    public int? Pid { get; }
    public string HeuristicPath { get; }
    public string Arguments { get; }
  }

  public class DotTraceAttachRequest
  {
    public DotTraceAttachRequest(int pid)
    {
      Pid = pid;
    }

    public int Pid { get; }
  }

  /// <summary>A profiled process, or a process that can be attached to.</summary>
  public class RdProfilingCore
  {
    public RdProfilingCore(string processName, string commandLine, int pid, string coreId, string version, string user)
    {
      ProcessName = processName;
      CommandLine = commandLine;
      Pid = pid;
      CoreId = coreId;
      Version = version;
      User = user;
    }

    public string ProcessName { get; }
    public string CommandLine { get; }
    public int Pid { get; }
    public string CoreId { get; }
    public string Version { get; }
    public string User { get; }

    public override string ToString() => $"{Pid} {ProcessName} {Version}";
  }

  public class DotTraceCoreCommand
  {
    public DotTraceCoreCommand(ProfilerCoreCommand command, string coreId)
    {
      Command = command;
      CoreId = coreId;
    }

    public ProfilerCoreCommand Command { get; }
    public string CoreId { get; }
  }

  public class RdDotTraceMessage
  {
    public RdDotTraceMessage(int processId, string message, bool isError)
    {
      ProcessId = processId;
      Message = message;
      IsError = isError;
    }

    public int ProcessId { get; }
    public string Message { get; }
    public bool IsError { get; }

    public override string ToString() => (IsError ? "error " : "") + ProcessId + ": " + Message;
  }

  /// <summary>A snapshot being taken: Status "P" while profiling, "F" while it is fetched, "D" when fetched.</summary>
  public class RdSnapshotInProcessItem
  {
    public RdSnapshotInProcessItem(string coreId, string status, string text, int progress)
    {
      CoreId = coreId;
      Status = status;
      Text = text;
      Progress = progress;
    }

    public string CoreId { get; }
    public string Status { get; }
    public string Text { get; }
    public int Progress { get; }

    public override string ToString() => CoreId + " " + Status;
  }

  public class RdDotTraceCoreRemovedState
  {
    public RdDotTraceCoreRemovedState(int processId)
    {
      ProcessId = processId;
    }

    public int ProcessId { get; }

    public override string ToString() => "removed " + ProcessId;
  }

  /// <summary>Which of the front end's profiling commands a core allows now.</summary>
  public class RdDotTraceOperationsState
  {
    public RdDotTraceOperationsState(bool canGetSnapshot, bool isWriting, bool canDetach, bool canKill, bool isApiControlled, int processId)
    {
      CanGetSnapshot = canGetSnapshot;
      IsWriting = isWriting;
      CanDetach = canDetach;
      CanKill = canKill;
      IsApiControlled = isApiControlled;
      ProcessId = processId;
    }

    public bool CanGetSnapshot { get; }
    public bool IsWriting { get; }
    public bool CanDetach { get; }
    public bool CanKill { get; }
    public bool IsApiControlled { get; }
    public int ProcessId { get; }

    public override string ToString() =>
      $"{ProcessId}: snapshot={CanGetSnapshot} writing={IsWriting} detach={CanDetach} kill={CanKill} api={IsApiControlled}";
  }

  public class RdSnapshotCreated
  {
    public RdSnapshotCreated(string coreId, DateTime creationTimeUtc, string applicationName)
    {
      CoreId = coreId;
      CreationTimeUtc = creationTimeUtc;
      ApplicationName = applicationName;
    }

    public string CoreId { get; }
    public DateTime CreationTimeUtc { get; }
    public string ApplicationName { get; }

    public override string ToString() => "created " + ApplicationName;
  }

  public class RdSnapshotDone
  {
    public RdSnapshotDone(string artefactId, string coreId, string path, string size)
    {
      ArtefactId = artefactId;
      CoreId = coreId;
      Path = path;
      Size = size;
    }

    public string ArtefactId { get; }
    public string CoreId { get; }
    public string Path { get; }
    public string Size { get; }

    public override string ToString() => $"done {CoreId} {Path} {Size}";
  }

  public class RdSnapshotRemoved
  {
    public RdSnapshotRemoved(string coreId)
    {
      CoreId = coreId;
    }

    public string CoreId { get; }

    public override string ToString() => "removed " + CoreId;
  }

  /// <summary>A profiling configuration template as the front end lists it.</summary>
  public class TemplateView
  {
    public TemplateView(string id, string name, IconModel icon)
    {
      Id = id;
      Name = name;
      Icon = icon;
    }

    public string Id { get; }
    public string Name { get; }
    public IconModel Icon { get; }

    public override string ToString() => Id + " \"" + Name + "\"";
  }
}
