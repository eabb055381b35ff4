// Stand-in for the IDE's MSTest support (the MSTest test case map). Plain: it holds the test case objects the host
// gives it.
using System.Collections.Generic;
using JetBrains.ReSharper.UnitTestFramework;

namespace JetBrains.ReSharper.UnitTesting.MSTest.Provider.New
{
  public class MsTestTestCaseMap : IMsTestTestCaseMap
  {
    private readonly Dictionary<IUnitTestElement, object> myTestCases = new Dictionary<IUnitTestElement, object>();

    public void Add(IUnitTestElement element, object testCase)
    {
      lock (myTestCases) myTestCases[element] = testCase;
    }

    public T TestCase<T>(IUnitTestElement element) where T : class
    {
      lock (myTestCases) return myTestCases.TryGetValue(element, out var testCase) ? testCase as T : null;
    }
  }
}
