/*
 * Reads a symbol-store method's source documents through its edit-and-continue interface: it takes
 * the count first, fills an array of that size, and re-reads up to retryingCount times when fewer
 * documents come back than were counted.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.DiaSymReader;
using JetBrains.Annotations;

namespace Debugger.Common.Utils
{
  public static class SymUnmanagedSymbolsUtils
  {
    [NotNull]
    public static ISymUnmanagedDocument[] GetDocumentsForMethodWithRetrying([NotNull] this ISymUnmanagedMethod method, int retryingCount)
    {
      // The method must also implement ISymEncUnmanagedMethod, because both document calls go
      // through that interface.
      var symMethod = (ISymEncUnmanagedMethod) method;
      var documentsCount = method.GetDocumentsCount();
      var docs = new ISymUnmanagedDocument[documentsCount];
      Marshal.ThrowExceptionForHR(symMethod.GetDocumentsForMethod(documentsCount, out var resultCount, docs));
      if (resultCount == documentsCount)
        return docs;
      // The same array is refilled on each retry, so a short read leaves no partial result behind.
      for (var i = 0; i < retryingCount; i++)
      {
        Marshal.ThrowExceptionForHR(symMethod.GetDocumentsForMethod(documentsCount, out var retryCount, docs));
        if (retryCount == documentsCount)
          return docs;
      }
      // The message reports the first read's count, not a retry's; with retryingCount zero or
      // below, no retry runs.
      throw new InvalidOperationException($"Read only {resultCount} of {documentsCount} items. {nameof(retryingCount)}={retryingCount}");
    }

    public static int GetDocumentsCount([NotNull] this ISymUnmanagedMethod method)
    {
      var symMethod = (ISymEncUnmanagedMethod) method;
      Marshal.ThrowExceptionForHR(symMethod.GetDocumentsForMethodCount(out var count));
      return count;
    }
  }
}
