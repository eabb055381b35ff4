/*
 * Launches a collector host process through ProcessElevatorApi, connects to it over a named pipe,
 * and drives collection sessions through the protocol class. The constructor runs Start at once
 * and registers Stop for when its lifetime ends. Each session is bound to the intersection of the
 * controller's lifetime and the caller's lifetime, and ending either one sends StopCollecting for
 * that session's id.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Etw;
using JetBrains.Etw.ControllerApi;
using JetBrains.Etw.EtwControllerApi;
using JetBrains.Lifetimes;
using JetBrains.Util;
using Microsoft.Win32.SafeHandles;

namespace DORSANEX.Plugin.DorsanexEtwCollector
{

  public class DorsanexEtwController : IDorsanexEtwController
  {

    /// <summary>
    /// This overload uses the default HostLaunchMode value.
    /// </summary>
    public DorsanexEtwController(Lifetime lifetime)
      : this(lifetime, default(JetBrains.Etw.EtwControllerApi.HostLaunchMode))
    {
    }

    public DorsanexEtwController(Lifetime lifetime, HostLaunchMode collectorHostMode)
    {
      myLifetime = lifetime;
      Start(collectorHostMode);
      lifetime.OnTermination(Stop);
    }

    public void CreateClrSession(Lifetime lifetime, [NotNull] Process process,
      [NotNull] SafeFileHandle streamingFileHandle, bool withRundown)
    {
      if (process == null)
        throw new ArgumentNullException("process");
      if (streamingFileHandle == null)
        throw new ArgumentNullException("streamingFileHandle");
      // The current process is passed as the owner of the handle, along with the handle's raw
      // value cast to int.
      CreateClrSession(lifetime, process.Id, Process.GetCurrentProcess().Id,
        (int)streamingFileHandle.DangerousGetHandle(), withRundown);
    }

    public void CreateClrSession(Lifetime lifetime, int targetPid, int handleOwnerPid, int handle, bool withRundown)
    {
      // The intersected lifetime ends when either the controller's lifetime or the caller's
      // lifetime ends.
      var connected = Lifetime.Intersect(myLifetime, lifetime);
      var sessionId = myDorsanexEtwCollectorProtocol.StartCollectingClr(
        (uint) targetPid, (uint) handleOwnerPid, (uint) handle, withRundown);
      // The stop callback is registered only after StartCollectingClr returns, so a failed start
      // registers nothing.
      connected.OnTermination(() => myDorsanexEtwCollectorProtocol.StopCollecting(sessionId));
    }

    public void CreateProcessSession(Lifetime lifetime, [NotNull] SafeFileHandle streamingFileHandle)
    {
      if (streamingFileHandle == null) throw new ArgumentNullException("streamingFileHandle");
      CreateProcessSession(lifetime, Process.GetCurrentProcess().Id, (int)streamingFileHandle.DangerousGetHandle());
    }

    public void CreateProcessSession(Lifetime lifetime, int handleOwnerPid, int handle)
    {
      var connected = Lifetime.Intersect(myLifetime, lifetime);
      var sessionId = myDorsanexEtwCollectorProtocol.StartCollectingProcesses((uint) handleOwnerPid, (uint) handle);
      // This mirrors the CLR session: the stop for this session id runs when the intersected
      // lifetime ends.
      connected.OnTermination(() => myDorsanexEtwCollectorProtocol.StopCollecting(sessionId));
    }

    private void Start(HostLaunchMode collectorHostMode)
    {
      var dorsanexFiles = EtwFiles.GetDorsanexFiles(ProcessorUtil.Architecture, false, false);
      // Messages and codes reported through the elevator callback are gathered here and checked
      // once Create returns.
      var errors = new System.Collections.Generic.List<Tuple<string, uint>>();
      // First throws InvalidOperationException if no file carries the requested marker.
      var collectorHostFile = dorsanexFiles.First(f => f.Item3 == EtwFiles.Marker.CollectorHostExe);
      var dorsanexEtwModuleFile = dorsanexFiles.First(f => f.Item3 == EtwFiles.Marker.DorsanexEtwDll);
      // Each executable path is built by joining Item1 and Item2 with the / operator.
      var controller = ProcessElevatorApi.Create(
        myLifetime, (message, code) => errors.Add(new Tuple<string, uint>(message, code)),
        true,
        collectorHostMode,
        default(JetBrains.Etw.EtwControllerApi.HostDeleteOptions),
        collectorHostFile.Item1 / collectorHostFile.Item2, dorsanexEtwModuleFile.Item1 / dorsanexEtwModuleFile.Item2,
        null, "Contoso DORSANEX Collector", "Contoso DORSANEX Collector", null);
      // Any reported errors become one AggregateException, with one ApplicationException per
      // tuple's text.
      if (errors.Any())
        throw new AggregateException(errors.Select(f => new ApplicationException(f.ToString())));

      // The "." server name means the local machine. Connect without a timeout waits until the
      // host's pipe accepts the connection.
      myPipeStream = new NamedPipeClientStream(".", controller.PipeName, PipeDirection.InOut);
      myPipeStream.Connect();
      myDorsanexEtwCollectorProtocol =
        new DorsanexEtwCollectorProtocol(new BinaryReader(myPipeStream), new BinaryWriter(myPipeStream));
      // The handshake runs before any session can be created, and it throws if the host rejects
      // the protocol version.
      myDorsanexEtwCollectorProtocol.Handshake();
    }

    /// <summary>
    /// Stop sends the Stop command and then disposes the pipe. The fields are nulled, so a second
    /// call does nothing.
    /// </summary>
    private void Stop()
    {
      myDorsanexEtwCollectorProtocol?.Stop();
      myDorsanexEtwCollectorProtocol = null;
      myPipeStream?.Dispose();
      myPipeStream = null;
    }

    private readonly Lifetime myLifetime;
    private NamedPipeClientStream myPipeStream;
    private DorsanexEtwCollectorProtocol myDorsanexEtwCollectorProtocol;
  }
}
