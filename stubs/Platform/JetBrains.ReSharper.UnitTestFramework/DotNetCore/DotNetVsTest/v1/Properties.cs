// Stand-in for the IDE's copy of the vstest object model (JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest
// .v1: TestCase, Properties): a test case with its properties by name ("TestCase.Id", "TestCase.Source",
// "TestCase.ExecutorUri", "TestCase.FullyQualifiedName"). Plain data.
using System.Collections.Generic;

namespace JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest.v1
{
  public static class Properties
  {
    /// <summary>The property's value, or the default when it is not there.</summary>
    public static T Get<T>(IDictionary<string, object> properties, string name) =>
      properties.TryGetValue(name, out var value) && value is T typed ? typed : default(T);
  }
}
