// Stand-in for the IDE platform's documents (ModificationCookie): the answer to whether a document may be written.
// Plain: a data object.
using System;

namespace JetBrains.DocumentModel
{
  public class ModificationCookie : IDisposable
  {
    public ModificationCookie(EnsureWritableResult result)
    {
      EnsureWritableResult = result;
    }

    public EnsureWritableResult EnsureWritableResult { get; }

    public void Dispose()
    {
    }
  }
}
