namespace JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface
{
  /// <summary>
  /// Gives the text under which an interval is sent.
  /// </summary>
  public interface IReadOnlyCollectionParameterValuesPresenter
  {
    string GetIntervalPresentation(CountableParameterValueInterval valueInterval);
  }
}
