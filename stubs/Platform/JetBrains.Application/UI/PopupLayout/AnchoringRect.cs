// Stand-in for the IDE platform's popup layout (JetBrains.Application.UI.PopupLayout): rectangles that popups are
// anchored to (a property of a WPF rectangle for as long as a lifetime lives), anchorings, and the layouter that
// places a popup beside an anchor. Plain: no popup is shown here; the rectangles are kept and transformed.
using System.Windows;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.PopupLayout
{
  public interface IAnchoringRect
  {
    IProperty<Rect> Rectangle { get; }
  }

  public abstract class AnchoringRect : IAnchoringRect
  {
    protected readonly Lifetime myLifetime;

    protected AnchoringRect(Lifetime lifetime)
    {
      myLifetime = lifetime;
      Rectangle = new Property<Rect>(lifetime, GetType().Name + ".Rectangle");
    }

    public IProperty<Rect> Rectangle { get; }
  }

  public class StaticAnchoringRect : AnchoringRect
  {
    public StaticAnchoringRect(Lifetime lifetime, Rect rect) : base(lifetime)
    {
      Rectangle.Value = rect;
    }

    /// <summary>Anchored to a point: an empty rectangle there.</summary>
    public StaticAnchoringRect(Lifetime lifetime, Point point) : this(lifetime, new Rect(point, new Size(0, 0)))
    {
    }
  }

  /// <summary>An inner rectangle given relative to an outer one, as a rectangle relative to what the outer is.</summary>
  public class NestedAnchoringRect : AnchoringRect
  {
    public NestedAnchoringRect(Lifetime lifetime, IAnchoringRect inner, IAnchoringRect outer) : base(lifetime)
    {
      Update(inner, outer);
      inner.Rectangle.Change.Advise(lifetime, args => Update(inner, outer));
      outer.Rectangle.Change.Advise(lifetime, args => Update(inner, outer));
    }

    private void Update(IAnchoringRect inner, IAnchoringRect outer)
    {
      var rect = inner.Rectangle.Value;
      if (!rect.IsEmpty) rect.Offset(outer.Rectangle.Value.X, outer.Rectangle.Value.Y);
      Rectangle.Value = rect;
    }
  }

  public static class AnchoringRectEx
  {
    /// <summary>The rectangle moved by the vector, following the original.</summary>
    public static IAnchoringRect Transform(this IAnchoringRect rect, Lifetime lifetime, Vector offset)
    {
      var moved = new StaticAnchoringRect(lifetime, Move(rect.Rectangle.Value, offset));
      rect.Rectangle.Change.Advise(lifetime, args => moved.Rectangle.Value = Move(args.New, offset));
      return moved;
    }

    private static Rect Move(Rect rect, Vector offset) => rect.IsEmpty ? rect : Rect.Offset(rect, offset);
  }

  public enum Anchoring { NearOutside, NearInside, MiddleInside, Center, FarInside, FarOutside, Before, After, First, Second, Last }

  public struct Anchoring2D
  {
    public static readonly Anchoring2D[] AnchorBottomOrTop =
      { new Anchoring2D(Anchoring.NearInside, Anchoring.After), new Anchoring2D(Anchoring.NearInside, Anchoring.Before) };

    public static readonly Anchoring2D[] AnchorTopOrBottom =
      { new Anchoring2D(Anchoring.NearInside, Anchoring.Before), new Anchoring2D(Anchoring.NearInside, Anchoring.After) };

    public Anchoring2D(Anchoring horizontal, Anchoring vertical)
    {
      Horizontal = horizontal;
      Vertical = vertical;
    }

    public Anchoring Horizontal { get; }
    public Anchoring Vertical { get; }
  }

  public interface IPopupLayouter
  {
    IAnchoringRect Anchor { get; }
  }

  /// <summary>Places a popup beside the anchor, trying the dispositions in order.</summary>
  public class DockingLayouter : IPopupLayouter
  {
    public DockingLayouter(Lifetime lifetime, IAnchoringRect anchor, Anchoring2D[] dispositions, int margin = 0, bool forceFitX = false)
    {
      Anchor = anchor;
    }

    /// <summary>Places a popup beside the anchor, in the default disposition.</summary>
    public DockingLayouter(Lifetime lifetime, IAnchoringRect anchor) : this(lifetime, anchor, new Anchoring2D[0])
    {
    }

    public IAnchoringRect Anchor { get; }
  }
}
