namespace JetBrains.dotCover.Core.Filtering.Model.Interface
{
  /// <summary>
  /// The filters of an application run under coverage.
  /// </summary>
  public interface ICoverApplicationFiltersProvider : IFiltersProvider
  {
  }
}
