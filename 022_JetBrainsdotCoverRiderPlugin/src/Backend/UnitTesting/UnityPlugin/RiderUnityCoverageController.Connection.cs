using System;
using System.Diagnostics;
using System.Threading.Tasks;
using JetBrains.Collections.Viewable;
using JetBrains.dotCover.UnityService.RdModel.Client;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Impl;
using JetBrains.Util;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.UnityPlugin
{
  internal partial class RiderUnityCoverageController
  {
    /// <summary>
    /// The connection to the current service; ended when another replaces it.
    /// </summary>
    private LifetimeDefinition myUnityCoverageServiceConnectionLifetime;

    /// <summary>
    /// The file in which the service that runs the editor of the process leaves "pid,port" once it listens.
    /// </summary>
    internal static FileSystemPath GetConnectionFilePath(FileSystemPath connectionsFolder, int unityEditorProcessId) =>
      connectionsFolder / (unityEditorProcessId + ".txt");

    /// <summary>
    /// Waits for the service's connection file, connects the protocol to the port it names on this machine and binds
    /// the service's model; true once the service says it is connected to the editor. False, with nothing kept, when
    /// no file comes in time, the file is malformed, its service is not running or it does not connect in time.
    /// </summary>
    private async Task<bool> CreateUnityCoverageServiceConnectionTask(int unityEditorProcessId)
    {
      var timeout = TimeSpan.FromSeconds(WaitForConnectionTimeoutSec);
      var connectionFile = GetConnectionFilePath(myUnityCoverageServiceConnectionsFolder, unityEditorProcessId);
      var waitedFor = Stopwatch.StartNew();
      while (!connectionFile.ExistsFile)
      {
        if (waitedFor.Elapsed > timeout || !myLifetime.IsAlive)
        {
          myLogger.Warn("No Unity Coverage Service connection file for Unity Editor process {0}: {1}", unityEditorProcessId, connectionFile);
          return false;
        }
        await Task.Delay(100);
      }

      if (!ConnectionFileReader.TryReadConnectionFile(connectionFile, out var unityServicePid, out var unityServicePort))
      {
        myLogger.Warn("Malformed Unity Coverage Service connection file: {0}", connectionFile);
        return false;
      }
      if (!IsProcessRunning(unityServicePid))
      {
        myLogger.Warn("Unity Coverage Service process {0} of the connection file {1} is not running", unityServicePid, connectionFile);
        return false;
      }

      myLogger.Verbose("Connecting to Unity Coverage Service {0} on port {1}", unityServicePid, unityServicePort);
      var connectionLifetimeDefinition = myLifetime.CreateNested();
      var connectionLifetime = connectionLifetimeDefinition.Lifetime;
      var scheduler = new SimpleBackgroundThreadDispatcher(connectionLifetime, myLogger);
      var wire = new JetBrains.Rd.Impl.SocketWire.Client(connectionLifetime, scheduler, unityServicePort, "UnityCoverageService");
      var protocol = new Protocol("UnityCoverageService", new Serializers(), new Identities(IdKind.Client), scheduler, wire, connectionLifetime);
      var model = new DotCoverUnityServiceModel(connectionLifetime, protocol);

      // The connection ends when the socket closes after it was open, which unbinds the model.
      var wasConnected = false;
      wire.Connected.Advise(connectionLifetime, connected =>
      {
        if (connected) wasConnected = true;
        else if (wasConnected) connectionLifetimeDefinition.Terminate();
      });

      var serviceConnected = new TaskCompletionSource<bool>();
      model.Connected.Advise(connectionLifetime, connected => { if (connected) serviceConnected.TrySetResult(true); });
      connectionLifetime.OnTermination(() => serviceConnected.TrySetResult(false));
      if (await Task.WhenAny(serviceConnected.Task, Task.Delay(timeout)) != serviceConnected.Task || !serviceConnected.Task.Result)
      {
        myLogger.Warn("Unity Coverage Service {0} did not connect on port {1}", unityServicePid, unityServicePort);
        connectionLifetimeDefinition.Terminate();
        return false;
      }

      lock (myUnityCoverageServiceConnectionSync)
      {
        myUnityCoverageServiceConnectionLifetime?.Terminate();
        myUnityCoverageServiceConnectionLifetime = connectionLifetimeDefinition;
      }
      myUnityCoverageServiceModel.Value = model;
      myLogger.Verbose("Unity Coverage Service {0} connected", unityServicePid);
      return true;
    }

    private static bool IsProcessRunning(int processId)
    {
      try
      {
        return !Process.GetProcessById(processId).HasExited;
      }
      catch (ArgumentException)
      {
        return false;
      }
      catch (InvalidOperationException)
      {
        return false;
      }
    }
  }
}
