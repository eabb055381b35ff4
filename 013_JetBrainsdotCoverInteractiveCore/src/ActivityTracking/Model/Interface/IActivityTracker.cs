using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface
{
  /// <summary>
  /// Opt-in usage tracking: actions, parameter values and how long lifetimes last. Countable values are sent only as
  /// the presentation of the interval they fall in.
  /// </summary>
  public interface IActivityTracker
  {
    void TrackAction(string actionName, string details);

    void TrackStringParameterValue(string parameterName, string value);

    void TrackCountableParameterValue(string parameterName, ulong value,
      IReadOnlyCollectionParameterValuesQuantizer quantizer,
      IReadOnlyCollectionParameterValuesPresenter presenter);

    /// <summary>
    /// Tracks the milliseconds from now until the lifetime ends.
    /// </summary>
    void TrackLifetimeDuration(Lifetime lifetime, string parameterName,
      IReadOnlyCollectionParameterValuesQuantizer millisecondsQuantizer,
      IReadOnlyCollectionParameterValuesPresenter millisecondsPresenter);

    void AbortLifetimeDurationTracking(Lifetime lifetime);
  }
}
