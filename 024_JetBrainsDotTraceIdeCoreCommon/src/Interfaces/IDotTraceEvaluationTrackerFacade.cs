namespace JetBrains.DotTrace.Ide.Core.Common.Interfaces
{
  /// <summary>
  /// Trial-use tracking: the product's licensing counts each use of a profiling feature while it is evaluated. The
  /// IDE's licensing hands it in.
  /// </summary>
  public interface IDotTraceEvaluationTrackerFacade
  {
    void FireEntityUsed();
  }
}
