/*
 * Drives the Rider profiling session pipeline through the IdeShell harness. A launcher session is
 * started, fake cores are connected and disconnected through the HostProfilingInstance events, and
 * each test reads what the active session sends to the front end as name and value pairs. Core is
 * a fake core whose state the tests set by hand and whose executed commands are recorded. Other
 * tests cover dropping snapshots, the front end's switch for disabling profiling, refusing a
 * second solution provider for the launcher, and a start whose host throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using JetBrains.DataFlow;
using JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Snapshot;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Info;
using JetBrains.ProfilingInstance;
using JetBrains.Rider.Model;
using JetBrains.Util;
using ProfilerFrontEnd;
using Xunit;

namespace JetBrains.DotTrace.Ide.Rider.Tests
{
  public class SessionTests
  {
    /// <summary>
    /// Fake core with a fresh GUID for each instance and a state that starts at Profiling; it
    /// allows every way of closing and only records the commands it is given.
    /// </summary>
    private sealed class Core : IMeasureCoreHostProfile
    {
      public Core(int pid, string executable)
      {
        // The command line is the executable followed by " --run".
        ProfileeProcessInfo = new ProfileeProcessInfo(pid, executable, executable + " --run");
      }

      public CoreIdentity CoreIdentity { get; } = new CoreIdentity(Guid.NewGuid());
      public ProfileeProcessInfo ProfileeProcessInfo { get; }
      public IProperty<MeasureCoreHostProfileStates> MeasureState { get; } = new Property<MeasureCoreHostProfileStates>("State", MeasureCoreHostProfileStates.Profiling);
      public List<MeasureCoreCommand> Commands { get; } = new List<MeasureCoreCommand>();
      public bool CanClose(CoreCloseWay closeWay) => true;
      public void ExecuteCommand(MeasureCoreCommand command) => Commands.Add(command);
    }

    /// <summary>
    /// Performance profiling of a standalone program, the configuration every test here starts
    /// from.
    /// </summary>
    private static ProfileConfiguration Configuration(string program) =>
      new ProfileConfiguration {Info = new PerformanceInfo(), Argument = new StandaloneArgument {FileName = program}};

    [Fact]
    public void UnitTestSessionReportsCoresAndSnapshotsToTheFrontEnd() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      var sent = new List<(string Name, object Value)>();
      // A nested lifetime for the launch, so that terminating it ends the session while the test's
      // own lifetime stays alive.
      var launch = lifetime.CreateNested();
      Assert.True(ide.Model.CanStartProfiling.Value);

      var session = ide.Launcher.StartNewSession(launch.Lifetime);
      // Starting a session turns CanStartProfiling off until the launch lifetime ends.
      Assert.False(ide.Model.CanStartProfiling.Value);
      var instance = (HostProfilingInstance) session.StartProfiling(Configuration("/tests/testhost.exe"));
      var active = ide.Model.ActiveSession.Value;
      active.Sent.Advise(lifetime, e => { lock (sent) sent.Add(e); });
      Assert.Equal("Waiting for the .NET Framework application to start...", active.WaitingForText.Value);

      var core = new Core(42, "/tests/testhost.exe");
      instance.CoreConnected.Fire(core);
      var added = (RdProfilingCore) sent.Single(e => e.Name == "CoreAdded").Value;
      // The process name is the executable's file name without folder or extension, so
      // /tests/testhost.exe gives testhost.
      Assert.Equal((42, "testhost", core.CoreIdentity.CoreGuid.ToString()), (added.Pid, added.ProcessName, added.CoreId));

      // Moving the core to Writing sends a state change flagged as writing and exactly one
      // SnapshotCreated, named for the application.
      core.MeasureState.Value = MeasureCoreHostProfileStates.Writing;
      var state = (RdDotTraceOperationsState) sent.Last(e => e.Name == "CoreStateChanged").Value;
      Assert.True(state.IsWriting);
      Assert.Equal("testhost", ((RdSnapshotCreated) sent.Single(e => e.Name == "SnapshotCreated").Value).ApplicationName);

      var snapshot = FileSystemPath.Parse(Path.GetTempFileName());
      // 2048 zero bytes, so the size text of the finished snapshot reads 2 KB.
      File.WriteAllBytes(snapshot.FullPath, new byte[2048]);
      instance.SnapshotSaved.Fire(Pair.Of(snapshot, core.ProfileeProcessInfo));
      var done = (RdSnapshotDone) sent.Single(e => e.Name == "SnapshotDone").Value;
      Assert.Equal((snapshot.FullPath, "2 KB"), (done.Path, done.Size));
      // The saved snapshot becomes the only artifact of the single registered session.
      Assert.Single(ide.Sessions.Sessions.Single().Artifacts);

      // The front end's snapshot list of the session gives the snapshot to the data context by its id.
      var artefacts = ide.DataContext(active.SnapshotsListId, done.ArtefactId).GetData(JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions.DotTraceIdeDataConstants.Artefacts);
      Assert.Equal(snapshot, artefacts.Single().Path);

      // Commands of the front end reach the cores.
      active.SendProfilerCoreCommand.Start(ProfilerCoreCommand.ApiPause);
      Assert.Equal(MeasureCoreCommand.ApiPause, Assert.Single(core.Commands));

      // Disconnecting the only core both removes it and finishes the session.
      instance.CoreDisconnected.Fire(core);
      Assert.Contains(sent, e => e.Name == "CoreRemoved");
      Assert.Contains(sent, e => e.Name == "SessionIsFinished");

      var activated = false;
      ide.Model.ToolWindowActivated.Advise(lifetime, _ => activated = true);
      // Ending the launch activates the tool window, turns CanStartProfiling back on and ends the
      // profiling instance's lifetime.
      launch.Terminate();
      Assert.True(activated);
      Assert.True(ide.Model.CanStartProfiling.Value);
      Assert.True(instance.Lifetime.IsNotAlive);
      File.Delete(snapshot.FullPath);
    });

    [Fact]
    public void DroppingSnapshotsOfTheSessionTellsTheFrontEnd() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      var instance = (HostProfilingInstance) ide.Launcher.StartNewSession(lifetime).StartProfiling(Configuration("/app/App.exe"));
      var active = ide.Model.ActiveSession.Value;
      var sent = new List<(string Name, object Value)>();
      active.Sent.Advise(lifetime, e => sent.Add(e));
      var profiling = new Core(1, "/app/App.exe");
      var finished = new Core(2, "/app/Child.exe");
      instance.CoreConnected.Fire(profiling);
      instance.CoreConnected.Fire(finished);
      // The child core is snapshotted while the first core is still profiling; sent is cleared so
      // that only the drop's messages remain.
      finished.MeasureState.Value = MeasureCoreHostProfileStates.Snapshotted;
      sent.Clear();

      // DropSnapshot removes a snapshot only for the core that is still profiling, so core 1's id
      // is the only one reported.
      active.SessionCommand.Fire(ProfilerCoreCommand.DropSnapshot);
      Assert.Equal(new[] {profiling.CoreIdentity.CoreGuid.ToString()}, sent.Where(e => e.Name == "SnapshotRemoved").Select(e => ((RdSnapshotRemoved) e.Value).CoreId));

      // A core that fails while writing drops its snapshot.
      profiling.MeasureState.Value = MeasureCoreHostProfileStates.Writing;
      sent.Clear();
      // Going from Writing to Error sends SnapshotRemoved, and the first state change sent after
      // it is flagged as API-controlled.
      profiling.MeasureState.Value = MeasureCoreHostProfileStates.Error;
      Assert.Contains(sent, e => e.Name == "SnapshotRemoved");
      Assert.True(((RdDotTraceOperationsState) sent.First(e => e.Name == "CoreStateChanged").Value).IsApiControlled);
    });

    [Fact]
    public void FrontEndCanDisableProfiling() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      Assert.True(ide.CanStart.CanStart());
      // The front end's DisableProfiling flag turns CanStart off and back on in step with it.
      ide.Model.DisableProfiling.Value = true;
      Assert.False(ide.CanStart.CanStart());
      ide.Model.DisableProfiling.Value = false;
      Assert.True(ide.CanStart.CanStart());
    });

    [Fact]
    public void LauncherServesOneSolutionAtATime() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      // Creating a provider over the shell's launcher throws InvalidOperationException, so the
      // launcher serves only one solution at a time.
      Assert.Throws<InvalidOperationException>(() => new SessionLauncherSolutionDependenciesProvider(lifetime, ide.Launcher, ide.Host, ide.SnapshotManager));
    });

    [Fact]
    public void FailedStartIsReported() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      var configuration = Configuration("/app/App.exe");
      // A host whose Name throws makes the start fail.
      configuration.HostParameters = new UnknownHost();

      // StartProfiling returns null and records exactly one failure, rather than letting the
      // exception escape the test.
      Assert.Null(ide.Launcher.StartNewSession(lifetime).StartProfiling(configuration));
      Assert.Single(ide.Errors.Failures);
    });

    private sealed class UnknownHost : JetBrains.Profiler.Windows.HostParameters.IHostParameters
    {
      /// <summary>
      /// Every read of Name throws NotSupportedException.
      /// </summary>
      public string Name => throw new NotSupportedException("No such host");
    }
  }
}
