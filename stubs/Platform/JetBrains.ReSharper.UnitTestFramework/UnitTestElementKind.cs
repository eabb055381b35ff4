// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.UnitTestElementKind).
namespace JetBrains.ReSharper.UnitTestFramework
{
  public enum UnitTestElementKind
  {
    Unknown,
    Test,
    TestContainer
  }
}
