/*
 * Provides ready-made presenters: plain bounds with no units, and milliseconds shown as seconds by
 * scaling with 0.001 and adding "sec".
 */
namespace JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface.ParameterValuesPresenters
{
  public static class SharedParameterValuesPresenters
  {
    public static readonly IReadOnlyCollectionParameterValuesPresenter ValuesWithoutUnits =
      new SimpleParameterValuesPresenter();

    public static readonly IReadOnlyCollectionParameterValuesPresenter MillisecondsToSeconds =
      new SimpleParameterValuesPresenter("sec", 0.001);
  }
}
