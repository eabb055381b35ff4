// Stand-in for the IDE's MSTest support (JetBrains.ReSharper.UnitTesting.MSTest.Provider.New.IMsTestTestCaseMap): the
// MSTest test case object of each element.
using JetBrains.ReSharper.UnitTestFramework;

namespace JetBrains.ReSharper.UnitTesting.MSTest.Provider.New
{
  public interface IMsTestTestCaseMap
  {
    /// <summary>Null for an element with no test case.</summary>
    T TestCase<T>(IUnitTestElement element) where T : class;
  }
}
