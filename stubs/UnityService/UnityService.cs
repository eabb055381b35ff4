// Stand-in for the Unity coverage service (JetBrains.dotCover.UnityService.exe), an outside program: started by the
// IDE with "-ConfigFile=<file> [-DebugMode] [-EnableLogging -LogLevel=<level>]", it starts the Unity editor of the JSON
// config, listens for the IDE on a loopback port and leaves "<service pid>,<port>" in the connection file
// <ConnectionsFolderPath>/<editor pid>.txt. Once the IDE is connected it says so (Connected); when the editor exits it
// reports an alert, a raw snapshot and its log (what it was started with), then exits. Plain: no profiler runs in the
// editor, so the raw snapshot is an empty file.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using JetBrains.dotCover.UnityService.RdModel.Client;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Impl;
using JetBrains.Util;
using Newtonsoft.Json.Linq;

namespace JetBrains.dotCover.UnityService
{
  public static class UnityService
  {
    public static int Main(string[] args)
    {
      var configFile = Array.Find(args, arg => arg.StartsWith("-ConfigFile="))?.Substring("-ConfigFile=".Length).Trim('"');
      if (configFile == null || !File.Exists(configFile))
      {
        Console.Error.WriteLine("No config file: " + string.Join(" ", args));
        return 1;
      }
      var configText = File.ReadAllText(configFile);
      var config = JObject.Parse(configText);
      var connectionsFolder = (string) config["ConnectionsFolderPath"];
      Directory.CreateDirectory(connectionsFolder);

      var editor = Process.Start(new ProcessStartInfo((string) config["UnityPath"], (string) config["UnityArgs"] ?? "") {UseShellExecute = false});
      using (var definition = Lifetime.Define())
      {
        var lifetime = definition.Lifetime;
        var scheduler = new SimpleBackgroundThreadDispatcher(lifetime, Logger.GetLogger("UnityService"));
        var wire = new JetBrains.Rd.Impl.SocketWire.Server(lifetime, scheduler);
        var protocol = new Protocol("UnityCoverageService", new Serializers(), new Identities(IdKind.Server), scheduler, wire, lifetime);
        var model = new DotCoverUnityServiceModel(lifetime, protocol);
        var ideConnected = new ManualResetEventSlim();
        wire.Connected.Advise(lifetime, connected => { if (connected) ideConnected.Set(); });

        var connectionFile = Path.Combine(connectionsFolder, editor.Id + ".txt");
        File.WriteAllText(connectionFile + ".new", Process.GetCurrentProcess().Id + "," + wire.Port);
        File.Move(connectionFile + ".new", connectionFile);

        if (ideConnected.Wait(TimeSpan.FromMinutes(1)))
          scheduler.Queue(() => model.Connected.Value = true);
        editor.WaitForExit();

        var snapshotsFolder = Path.Combine(connectionsFolder, "Snapshots");
        Directory.CreateDirectory(snapshotsFolder);
        var snapshotFile = Path.Combine(snapshotsFolder, editor.Id + ".dcvr");
        File.WriteAllBytes(snapshotFile, new byte[0]);
        var logFile = Path.Combine(connectionsFolder, editor.Id + ".log");
        File.WriteAllText(logFile, "arguments: " + string.Join(" ", args) + Environment.NewLine + "config: " + configText + Environment.NewLine +
          $"editor: process {editor.Id}, exit code {editor.ExitCode}; connection: {File.ReadAllText(connectionFile)}" + Environment.NewLine);
        File.Delete(connectionFile);

        var reported = new ManualResetEventSlim();
        scheduler.Queue(() =>
        {
          model.Alert.Fire(new AlertEvent($"The Unity Editor (process {editor.Id}) exited", AlertEventSeverity.Info));
          model.SnapshotDone.Fire(snapshotFile);
          model.LogDone.Fire(logFile);
          reported.Set();
        });
        reported.Wait(TimeSpan.FromSeconds(10));
        // The IDE handles the last messages before the connection closes.
        Thread.Sleep(500);
      }
      return 0;
    }
  }
}
