namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage
{
  /// <summary>
  /// The notifications of solution coverage, with those of every unit-test session.
  /// </summary>
  public interface ISolutionCoverageNotificationsSink : INotificationsSink
  {
  }
}
