/*
 * Returns the issue tracker for a document identified by its non-null file system path.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Util;

namespace DORSANEX.Plugin.Presentation.CodeVision
{
  public interface ICodeVisionService
  {
    ICodeVisionDocumentIssuesTracker GetDocumentTracker([NotNull] FileSystemPath documentPath);
  }
}
