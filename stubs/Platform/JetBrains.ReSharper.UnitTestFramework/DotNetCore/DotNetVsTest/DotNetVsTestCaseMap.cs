// Stand-in for the IDE's .NET (vstest) unit-test support (the test case map). Plain: it holds the test cases the
// host gives it.
using System.Collections.Generic;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest.v1;

namespace JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest
{
  public class DotNetVsTestCaseMap : IDotNetVsTestCaseMap
  {
    private readonly Dictionary<IUnitTestElement, TestCase> myTestCases = new Dictionary<IUnitTestElement, TestCase>();

    public void Add(IUnitTestElement element, TestCase testCase)
    {
      lock (myTestCases) myTestCases[element] = testCase;
    }

    public TestCase TestCase(IUnitTestElement element)
    {
      lock (myTestCases) return myTestCases.TryGetValue(element, out var testCase) ? testCase : null;
    }
  }
}
