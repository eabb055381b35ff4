namespace JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface
{
  /// <summary>
  /// Puts a value into one of a fixed row of intervals.
  /// </summary>
  public interface IReadOnlyCollectionParameterValuesQuantizer
  {
    CountableParameterValueInterval GetInterval(ulong value);
  }
}
