// Stand-in for the IDE's unit-test run strategies (JetBrains.ReSharper.UnitTestFramework.Strategy.IMsTestMetroStrategy):
// MSTest tests of a Windows Store app run inside its deployed package. Plain.
namespace JetBrains.ReSharper.UnitTestFramework.Strategy
{
  public interface IMsTestMetroStrategy : IUnitTestRunStrategy
  {
    string PackageFullName { get; }
  }
}
