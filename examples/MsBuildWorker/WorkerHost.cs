/*
 * Creates a protocol server on a socket wire and builds the model on it, then starts `dotnet
 * msbuild` on controller.targets with the wire's port and the task assembly's path. The
 * constructor blocks until the model reports it is initialized. Output from both of the child's
 * streams is collected into Output. Shutdown ends a session and waits for the process; Dispose
 * kills the process if it is still running and then terminates the lifetime the protocol and
 * dispatcher were created with.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Util;

namespace MsBuildWorkerExample
{
  /// <summary>
  /// The IDE's end of the worker: a protocol server on a loopback port, and `dotnet msbuild` running the worker's
  /// task with that port. Sessions are handed to the worker through the model's Session property.
  /// </summary>
  public sealed class WorkerHost : IDisposable
  {
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();
    private readonly Process myMsBuild;

    public WorkerHost(string logPath)
    {
      var lifetime = myLifetime.Lifetime;
      var scheduler = new SimpleBackgroundThreadDispatcher(lifetime, Logger.GetLogger("Ide"), "IdeDispatcher");
      // Assigned inside the callback the Protocol constructor is given; the port is read from it
      // when the command line is built.
      SocketWire.Server wire = null;
      var protocol = new Protocol(new Serializers(), new Identities(IdKind.Server), scheduler,
        p => wire = new SocketWire.Server(lifetime, p, null, "IdeServer"));
      Model = new MsBuildModel(lifetime, protocol);

      var directory = Path.GetDirectoryName(typeof(WorkerHost).Assembly.Location);
      var start = new ProcessStartInfo("dotnet",
        $"msbuild \"{Path.Combine(directory, "controller.targets")}\" -nologo -v:m -p:WorkerPort={wire.Port} " +
        $"\"-p:WorkerTaskAssembly={Path.Combine(directory, "JetBrains.Platform.MsBuild.TaskCommon.dll")}\" \"-p:WorkerLog={logPath}\"")
      {
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };
      // The host's process id is passed to the child through this environment variable.
      start.EnvironmentVariables["MSBUILD_TASK_PARENT_PROCESS_PID"] = Process.GetCurrentProcess().Id.ToString();
      start.EnvironmentVariables["MSBUILDNOINPROCNODE"] = null;
      myMsBuild = Process.Start(start);
      // Lines from both streams go into the same list in the order they arrive; the null line that
      // ends each stream is skipped.
      myMsBuild.OutputDataReceived += (_, e) => { if (e.Data != null) Output.Add(e.Data); };
      myMsBuild.ErrorDataReceived += (_, e) => { if (e.Data != null) Output.Add(e.Data); };
      myMsBuild.BeginOutputReadLine();
      myMsBuild.BeginErrorReadLine();

      // Polls every 50 ms until Initialized is set to true. It throws with everything the child
      // printed if the child exits first or two minutes pass.
      var deadline = DateTime.Now.AddMinutes(2);
      while (!Model.Initialized.HasValue || !Model.Initialized.Value)
      {
        if (myMsBuild.HasExited || DateTime.Now > deadline)
          throw new InvalidOperationException("The worker did not start:\n" + string.Join("\n", Output));
        Thread.Sleep(50);
      }
    }

    public MsBuildModel Model { get; }

    /// <summary>What `dotnet msbuild` printed.</summary>
    public List<string> Output { get; } = new List<string>();

    /// <summary>
    /// A new toolset is made on each read, with all twelve strings empty and the final flag true.
    /// </summary>
    public static ToolsetContext DefaultToolset => new ToolsetContext("", "", "", "", "", "", "", "", "", "", "", "", true);

    /// <summary>Shuts the session down, which ends the worker, and waits for `dotnet msbuild` to exit.</summary>
    public int Shutdown(Session session)
    {
      session.Shutdown.Fire();
      // Waits up to 60 seconds and then kills the process. The wait with no timeout then also lets
      // the redirected output finish before ExitCode is read.
      if (!myMsBuild.WaitForExit(60000)) myMsBuild.Kill();
      myMsBuild.WaitForExit();
      return myMsBuild.ExitCode;
    }

    public void Dispose()
    {
      if (!myMsBuild.HasExited) myMsBuild.Kill();
      myLifetime.Terminate();
    }
  }
}
