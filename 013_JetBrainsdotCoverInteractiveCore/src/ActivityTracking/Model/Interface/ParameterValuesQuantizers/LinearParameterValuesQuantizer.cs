/*
 * Maps a value to a fixed-width bucket aligned to multiples of the step, capped by an optional
 * maximum.
 */
namespace JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface.ParameterValuesQuantizers
{
  using System;

  public class LinearParameterValuesQuantizer : IReadOnlyCollectionParameterValuesQuantizer
  {
    private readonly ulong myStep;
    private readonly ulong myMaxValue;


    public LinearParameterValuesQuantizer(
      ulong step, ulong maxValue = ulong.MaxValue)
    {
      myStep = step;
      myMaxValue = maxValue;
    }


    public CountableParameterValueInterval GetInterval(ulong value)
    {
      // Values at or above the cap all fall into one open interval that starts at the cap.
      if (value >= myMaxValue)
      {
        return new CountableParameterValueInterval(myMaxValue);
      }

      // Integer division rounds down to the bucket start: step 10 maps 37 to 30..40, and with cap
      // 35 it maps 31 to 30..35; a zero step makes the division throw.
      var min = (value / myStep) *myStep;
      return new CountableParameterValueInterval(min, Math.Min(min + myStep, myMaxValue));
    }
  }
}
