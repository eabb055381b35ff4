/*
 * Turns a quantized interval into a label that doesn't depend on the current culture, scaling both
 * bounds by a multiplier and adding an optional units name.
 */
namespace JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface.ParameterValuesPresenters
{
  using System;
  using System.Globalization;
  using JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface;

  public class SimpleParameterValuesPresenter : IReadOnlyCollectionParameterValuesPresenter
  {
    private readonly string myParameterUnitsName;
    private readonly double myValuesMultipier;


    public SimpleParameterValuesPresenter(string parameterUnitsName = null, double valuesMultipier = 1)
    {
      myParameterUnitsName = parameterUnitsName;
      myValuesMultipier = valuesMultipier;
    }


    public string GetIntervalPresentation(CountableParameterValueInterval valueInterval)
    {
      // Max equal to ulong.MaxValue marks an open interval; with units "sec" and multiplier 0.001,
      // 1000..2000 renders as "1..2 sec" and an open interval from 1000 as "> 1 sec".
      var presentation = valueInterval.Max == ulong.MaxValue
        ? string.Format(CultureInfo.InvariantCulture, "> {0} {1}", valueInterval.Min * myValuesMultipier, myParameterUnitsName)
        : string.Format(CultureInfo.InvariantCulture, "{0}..{1} {2}", valueInterval.Min * myValuesMultipier, valueInterval.Max * myValuesMultipier, myParameterUnitsName);

      // With no units name the format leaves a trailing space, as in "30..40 ", which trimming
      // whitespace removes.
      return presentation.TrimEnd(Array.Empty<char>());
    }
  }
}
