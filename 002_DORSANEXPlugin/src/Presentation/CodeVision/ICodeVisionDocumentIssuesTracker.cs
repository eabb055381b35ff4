/*
 * Observable list of code vision issues for one document.
 */
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Presentation.CodeVision
{
  public interface ICodeVisionDocumentIssuesTracker
  {
    IListEvents<CodeVisionIssue> DocumentIssues { get; }
  }
}
