// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.IUnitTestSessionRepository): the
// solution's sessions.
using System.Collections.Generic;
using JetBrains.Core;
using JetBrains.DataFlow;
using JetBrains.ReSharper.UnitTestFramework.Session;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public interface IUnitTestSessionRepository
  {
    ISignal<IUnitTestSession> SessionCreated { get; }
    ISignal<IUnitTestSession> SessionDestroyed { get; }

    /// <summary>Fires once the sessions saved with the solution have been restored.</summary>
    ISignal<Unit> SessionsLoaded { get; }

    IEnumerable<IUnitTestSession> Query();
  }
}
