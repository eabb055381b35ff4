// Stand-in for the IDE's .NET (vstest) unit-test support (JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest
// .IDotNetVsTestCaseMap): the vstest test case of each element.
using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest.v1;

namespace JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest
{
  public interface IDotNetVsTestCaseMap
  {
    /// <summary>Null for an element with no test case of its own.</summary>
    TestCase TestCase(IUnitTestElement element);
  }
}
