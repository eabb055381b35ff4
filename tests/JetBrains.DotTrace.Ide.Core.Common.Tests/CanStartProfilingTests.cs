/*
 * Checks that profiling may start only while no session is registered and the manual switch is on.
 * It also checks that the provider reports to its subscriber every value it computes, whether or
 * not that value changed.
 */
using JetBrains.DotTrace.Ide.Core.Common.ShellComponents.Profiling;
using JetBrains.Lifetimes;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using Xunit;

namespace JetBrains.DotTrace.Ide.Core.Common.Tests
{
  public class CanStartProfilingTests
  {
    /// <summary>
    /// Profiling may start while no session is registered and the manual switch is on; the provider tells each change.
    /// </summary>
    [Fact]
    public void CanStartWithoutRegisteredSessionAndWithTheSwitchOn()
    {
      using (var lifetime = new LifetimeDefinition())
      {
        var sessions = new SessionCollection(lifetime.Lifetime);
        var canStart = new CanStartProfiling(lifetime.Lifetime, sessions);
        var told = new System.Collections.Generic.List<bool>();
        // Subscribing before any change records the current value first, so the expected list
        // starts with true.
        canStart.CanStartProvider.Advise(lifetime.Lifetime, told.Add);
        Assert.True(canStart.CanStart());

        var session = new SessionData();
        sessions.Register(session);
        Assert.False(canStart.CanStart());
        // The switch is turned off while a session still blocks starting, so removing the session
        // alone must not allow a start.
        canStart.SetCanStart(false);
        Assert.True(sessions.TryDeleteSession(session));
        Assert.False(canStart.CanStart());
        canStart.SetCanStart(true);
        Assert.True(canStart.CanStart());

        // The list holds five entries: the value at subscription, then one each for the register,
        // the switch-off, the delete and the switch-on, with the repeated false values reported
        // too.
        Assert.Equal(new[] {true, false, false, false, true}, told);
      }
    }
  }
}
