/*
 * Contract for starting a UnitTestProfileSession tied to a launch lifetime.
 */
using JetBrains.Lifetimes;

namespace JetBrains.dotTrace.Ide.Core.UnitTesting.Core.UnitTestRunner
{
  public interface IUnitTestSessionLauncher
  {
    UnitTestProfileSession StartNewSession(Lifetime launchLifetime);
  }
}
