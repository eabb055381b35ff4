// Stand-in for the IDE's copy of the vstest object model (JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest
// .v1: TestCase, Properties): a test case with its properties by name ("TestCase.Id", "TestCase.Source",
// "TestCase.ExecutorUri", "TestCase.FullyQualifiedName"). Plain data.
using System.Collections.Generic;

namespace JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest.v1
{
  public class TestCase
  {
    public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

    public string FullyQualifiedName => Properties.TryGetValue("TestCase.FullyQualifiedName", out var name) ? (string) name : null;
  }
}
