namespace JetBrains.dotCover.Ide.Core.EvaluationTracker.Model.Interface
{
  /// <summary>
  /// The licence's evaluation tracking: each use of a licensed feature is reported to it.
  /// </summary>
  public interface IEvaluationTrackerFacade
  {
    void FireEntityUsed();
  }
}
