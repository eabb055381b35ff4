using System.Globalization;

namespace JetBrains.Common.Util.Units
{
  /// <summary>A share of a whole, in percent; shown with two decimals.</summary>
  public readonly struct Percents
  {
    public Percents(double value)
    {
      Value = value;
    }

    public double Value { get; }

    public override string ToString() => Value.ToString("0.00", CultureInfo.InvariantCulture);
  }
}
