// Stand-in for the IDE platform's document managers (JetBrains.DocumentManagers: the file of a document).
using JetBrains.DocumentModel;
using JetBrains.Util;

namespace JetBrains.DocumentManagers
{
  public static class DocumentEx
  {
    /// <summary>The path of the document's file; empty for a document of no file.</summary>
    public static FileSystemPath TryGetFilePath(this IDocument document) => FileSystemPath.TryParse(document.Moniker);
  }
}
