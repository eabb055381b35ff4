// Stand-in for the IDE's MSTest support (JetBrains.ReSharper.UnitTesting.MSTest.Provider.Execution.MsTestRunStrategyBase):
// the run strategies of MSTest tests. Plain.
using JetBrains.ReSharper.UnitTestFramework.Strategy;

namespace JetBrains.ReSharper.UnitTesting.MSTest.Provider.Execution
{
  public abstract class MsTestRunStrategyBase : IUnitTestRunStrategy
  {
  }
}
