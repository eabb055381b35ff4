// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.UIAutomation.BeMargin, BeMarginItem,
// BeMargins): the margins of a control, each a unit and a count. Plain.
namespace JetBrains.Rider.Model.UIAutomation
{
  public class BeMargin
  {
    public BeMargin((BeMarginType, int) left, (BeMarginType, int) top, (BeMarginType, int) right, (BeMarginType, int) bottom)
    {
      Left = left;
      Top = top;
      Right = right;
      Bottom = bottom;
    }

    public BeMargin(BeMarginItem left, BeMarginItem top, BeMarginItem right, BeMarginItem bottom)
      : this((left.Type, left.Value), (top.Type, top.Value), (right.Type, right.Value), (bottom.Type, bottom.Value))
    {
    }

    public (BeMarginType Type, int Count) Left { get; }
    public (BeMarginType Type, int Count) Top { get; }
    public (BeMarginType Type, int Count) Right { get; }
    public (BeMarginType Type, int Count) Bottom { get; }

    public override string ToString() => $"{Left} {Top} {Right} {Bottom}";
  }

  /// <summary>One side's margin: a unit and a count.</summary>
  public struct BeMarginItem
  {
    public BeMarginItem(BeMarginType type, int value)
    {
      Type = type;
      Value = value;
    }

    public BeMarginType Type { get; }
    public int Value { get; }
  }

  public static class BeMargins
  {
    public static BeMargin Create((BeMarginType, int) left, (BeMarginType, int) top = default, (BeMarginType, int) right = default,
      (BeMarginType, int) bottom = default) => new BeMargin(left, top, right, bottom);

    /// <summary>One unit of each type.</summary>
    public static BeMargin Create(BeMarginType left, BeMarginType top, BeMarginType right, BeMarginType bottom) =>
      new BeMargin((left, 1), (top, 1), (right, 1), (bottom, 1));
  }
}
