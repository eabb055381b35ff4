/*
 * Tests how MeasureRemoteController fans measuring commands out to the profiled processes it
 * accepted. A process becomes a target only after it is accepted and reports Ready, and a filter
 * can accept a process without measuring it. Ending the controller's lifetime or calling KillAll
 * closes the controller to further processes and commands. Profile records each command it
 * receives as a string, so the tests compare call lists.
 */
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Common.UnitTesting.ControlKindProviders.RemoteApi.Measure;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Windows.RemoteApi;
using Xunit;

namespace JetBrains.Common.UnitTesting.ControlKindProviders.Tests
{
  public class MeasureRemoteControllerTests
  {
    [Fact]
    public void CommandsReachEveryReadyMeasuringProcessUntilTheControllerEnds()
    {
      var lifetime = new LifetimeDefinition();
      var controller = new MeasureRemoteController(lifetime.Lifetime,
        connectionsFilter: p => p.ConnectionInfo.CommandLine == "quiet" ? MeasureRemoteController.Acceptance.AcceptButDontMeasure : MeasureRemoteController.Acceptance.Accept);

      // Parameters without a measuring core are refused.
      Assert.False(controller.Accept(new PlainParameters()));
      var first = Connect(controller, "first");
      var quiet = Connect(controller, "quiet");
      controller.Measure("group");
      // Accepted while measuring is on, so it is told to start in the group at once rather than
      // through a Start call.
      var late = new Profile("late");
      Assert.True(controller.Accept(late));
      Assert.Equal("group", late.StartImmediately);
      controller.StateChanged(CoreRemoteProfileState.Ready, late);

      controller.StopContinueSnapshot();
      // After Terminating it gets no more commands, so it misses the Drop stop.
      controller.StateChanged(CoreRemoteProfileState.Terminating, late);
      controller.StopDropSnapshot();
      // Ending the lifetime sends Stop Save to the processes that are still ready; after that,
      // Measure and Accept do nothing.
      lifetime.Terminate();
      controller.Measure("after the end");

      Assert.Equal(new[] {"Start group", "Stop Continue", "Stop Drop", "Stop Save"}, first.Calls);
      Assert.Equal(new[] {"Stop Continue"}, late.Calls);
      Assert.Empty(quiet.Calls);
      Assert.False(controller.Accept(new Profile("after the end")));
    }

    [Fact]
    public void KillAllKillsEveryProcessAndStaysFinal()
    {
      var controller = new MeasureRemoteController(Lifetime.Eternal);
      // Real sleep processes let the test check that KillAll ends them.
      var first = Connect(controller, "first", Process.Start("sleep", "60"));
      controller.KillAll();
      controller.Measure("after kill");
      var late = new Profile("late", Process.Start("sleep", "60"));

      // After KillAll a new process is refused, yet its process is killed too.
      Assert.False(controller.Accept(late));
      Assert.True(first.Process.WaitForExit(10000));
      Assert.True(late.Process.WaitForExit(10000));
      Assert.Empty(first.Calls);
    }

    private static Profile Connect(MeasureRemoteController controller, string commandLine, Process process = null)
    {
      var profile = new Profile(commandLine, process);
      Assert.True(controller.Accept(profile));
      controller.StateChanged(CoreRemoteProfileState.Ready, profile);
      return profile;
    }

    private class PlainParameters : IAcceptParameters
    {
      public RemoteConnectionInfo ConnectionInfo { get; } = new RemoteConnectionInfo();
    }

    /// <summary>One connecting process: its accept parameters and its measuring core.</summary>
    private class Profile : IMeasureAcceptParameters, IMeasureCoreRemoteProfile
    {
      public Profile(string commandLine, Process process = null)
      {
        Process = process;
        // Without a process the id is 0.
        ConnectionInfo = new RemoteConnectionInfo {CommandLine = commandLine, ProcessId = (uint) (process?.Id ?? 0)};
      }

      public Process Process { get; }
      public RemoteConnectionInfo ConnectionInfo { get; }
      public string StartImmediately { get; private set; }
      public List<string> Calls { get; } = new List<string>();

      public void SetStartImmediately(string groupName) => StartImmediately = groupName;
      public void Start(string groupName) => Calls.Add("Start " + groupName);
      public void Stop(MeasureStopMode mode) => Calls.Add("Stop " + mode);
    }
  }
}
