// Stand-in for the IDE platform's documents (EnsureWritableResult): whether a document could be made writable.
namespace JetBrains.DocumentModel
{
  public enum EnsureWritableResult
  {
    SUCCESS,
    FAILURE
  }
}
