// Stand-in for the IDE's .NET (vstest) unit-test support (JetBrains.ReSharper.UnitTestFramework.DotNetCore): the run
// strategy of tests run through vstest. Plain marker.
using JetBrains.ReSharper.UnitTestFramework.Strategy;

namespace JetBrains.ReSharper.UnitTestFramework.DotNetCore
{
  public interface IDotNetCoreTestRunStrategy : IUnitTestRunStrategy
  {
  }
}
