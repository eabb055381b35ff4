/*
 * Provides a tracker that accepts every tracking call and discards it: each method has an empty
 * body, so nothing is recorded, queued or timed, and lifetimes passed to it get no termination
 * actions.
 */
namespace JetBrains.dotCover.Interactive.Core.ActivityTracking.Model
{
  using Application;
  using DataFlow;
  using Interface;
  using JetBrains.Lifetimes;

  [ShellComponent]
  public class FakeActivityTracker : IActivityTracker
  {
    public void TrackAction(string actionName, string details) { }


    public void TrackStringParameterValue(string parameterName, string value) { }


    public void TrackCountableParameterValue(string parameterName, ulong value,
      IReadOnlyCollectionParameterValuesQuantizer quantizer,
      IReadOnlyCollectionParameterValuesPresenter presenter)
    { }


    public void TrackLifetimeDuration(
      Lifetime lifetime,
      string parameterName,
      IReadOnlyCollectionParameterValuesQuantizer millisecondsQuantizer,
      IReadOnlyCollectionParameterValuesPresenter millisecondsPresenter)
    { }


    public void AbortLifetimeDurationTracking(Lifetime lifetime) { }
  }
}
