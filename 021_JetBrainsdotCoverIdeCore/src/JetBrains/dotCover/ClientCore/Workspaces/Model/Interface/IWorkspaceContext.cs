using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup;
using JetBrains.Util;

namespace JetBrains.dotCover.ClientCore.Workspaces.Model.Interface
{
  /// <summary>
  /// The workspace on whose coverage a document's markup is built.
  /// </summary>
  public interface IWorkspaceContext
  {
    string WorkspaceKind { get; }

    /// <summary>
    /// The statements the workspace's snapshot holds for the source file, or null.
    /// </summary>
    DocumentStatementsInfo TryGetDocumentStatements(FileSystemPath filePath);
  }
}
