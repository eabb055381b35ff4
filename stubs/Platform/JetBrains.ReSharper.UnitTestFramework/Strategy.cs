// Stand-in for the IDE's unit-test run strategies (JetBrains.ReSharper.UnitTestFramework.Strategy): how a run's
// tests are executed. Plain markers.
namespace JetBrains.ReSharper.UnitTestFramework.Strategy
{
  public interface IUnitTestRunStrategy
  {
  }

  /// <summary>Runs tests in a separate runner process.</summary>
  public interface IOutOfProcessUnitTestRunStrategy : IUnitTestRunStrategy
  {
  }
}
