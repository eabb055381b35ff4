// Stand-in for the IDE's unit-test framework (the elements the test providers find): a test or fixture with its kind,
// its parent and children, and the run strategy its provider gives it. Plain data the host fills.
using System.Collections.Generic;
using JetBrains.ReSharper.UnitTestFramework.Strategy;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public class UnitTestElement : IUnitTestElement
  {
    private readonly List<IUnitTestElement> myChildren = new List<IUnitTestElement>();

    public UnitTestElement(UnitTestElementId id, UnitTestElementKind kind, UnitTestElement parent = null)
    {
      Id = id;
      Kind = kind;
      ParentElement = parent;
      parent?.myChildren.Add(this);
    }

    public UnitTestElementId Id { get; }
    public UnitTestElementKind Kind { get; }
    public UnitTestElement ParentElement { get; }
    public IReadOnlyCollection<IUnitTestElement> ChildElements => myChildren;

    /// <summary>Made while tests ran (a data row, a theory case), not found in code.</summary>
    public bool IsDynamic { get; set; }

    public IUnitTestRunStrategy RunStrategy { get; set; }

    public override string ToString() => Id.ToString();
  }
}
