/*
 * Maps a value to a bucket whose width is multiplied by the growth rate each time enough buckets
 * of the current width have been passed, so resolution falls off roughly logarithmically. With
 * initial width 1 and rate 10 the buckets are 0..1, 1..2 up to 9..10, then 10..20 up to 90..100,
 * then 100..200 and so on.
 */
namespace JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface.ParameterValuesQuantizers
{
  public class QuasiExponentialParameterValuesQuantizer : IReadOnlyCollectionParameterValuesQuantizer
  {
    private readonly ulong myInitialIntervalsWidth;

    private readonly uint myGrowthRate;


    public QuasiExponentialParameterValuesQuantizer(
      ulong initialIntervalsWidth, uint growthRate = 10)
    {
      myInitialIntervalsWidth = initialIntervalsWidth;
      myGrowthRate = growthRate;
    }


    public CountableParameterValueInterval GetInterval(ulong value)
    {
      if (value < myInitialIntervalsWidth)
      {
        return new CountableParameterValueInterval(0, myInitialIntervalsWidth);
      }

      var intervalWidth = myInitialIntervalsWidth;
      var intervalMax = 2 * intervalWidth;
      uint growIntervalCounter = 1;

      // Walks the buckets one by one: the counter counts buckets of the current width, and when it
      // reaches the rate the width grows; for value 25 the walk stops at 20..30.
      while (value >= intervalMax)
      {
        growIntervalCounter++;
        if (growIntervalCounter >= myGrowthRate)
        {
          growIntervalCounter = 1;
          intervalWidth *= myGrowthRate;
        }

        intervalMax += intervalWidth;
      }

      return new CountableParameterValueInterval(intervalMax - intervalWidth, intervalMax);
    }
  }
}
