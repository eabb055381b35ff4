namespace JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Impl
{
  using Application;
  using Application.BuildScript.Application.Zones;

  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotCoverActivityTrackingImplZone> { }
}


namespace JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface
{
  public class CountableParameterValueInterval
  {
    public ulong Min { get; private set; }
    public ulong Max { get; private set; }


    /// <summary>
    /// Max defaults to ulong.MaxValue, an open interval, when only a lower bound is given.
    /// </summary>
    public CountableParameterValueInterval(ulong min, ulong max = ulong.MaxValue)
    {
      Min = min;
      Max = max;
    }
  }
}
