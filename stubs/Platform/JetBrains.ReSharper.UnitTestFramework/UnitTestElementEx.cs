// Stand-in for the IDE's unit-test framework (the tree of elements and element queries): read from the stand-in's
// UnitTestElement; another element has no parent, no children and no strategy.
using System.Collections.Generic;
using JetBrains.ReSharper.UnitTestFramework.Strategy;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public static class UnitTestElementEx
  {
    extension(IUnitTestElement element)
    {
      public IUnitTestElement Parent => (element as UnitTestElement)?.ParentElement;

      public IReadOnlyCollection<IUnitTestElement> Children => (element as UnitTestElement)?.ChildElements ?? new IUnitTestElement[0];
    }

    public static bool IsOfKind(this IUnitTestElement element, UnitTestElementKind kind) => (element as UnitTestElement)?.Kind == kind;

    public static bool IsDynamic(this IUnitTestElement element) => (element as UnitTestElement)?.IsDynamic == true;

    /// <summary>How the element's tests run under the host.</summary>
    public static IUnitTestRunStrategy GetRunStrategy(this IUnitTestElement element, IHostProvider hostProvider) => (element as UnitTestElement)?.RunStrategy;
  }
}
