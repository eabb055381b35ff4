/*
 * Indexes a parsed PDB's debug data for the debugger. The constructor walks every method once and
 * fills three maps: documents with their methods by document index, methods by token, and
 * documents by resolved file path. Later lookups only read these maps, and the wrappers it creates
 * call back into it for document and method lists.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.DiaSymReader;
using System.Linq;
using JetBrains.Metadata.Utils.PE.Directories;
using Debugger.Common.PathResolution;
using Debugger.Common.Utils;

namespace Debugger.Common.ManagedSymbols.PdbSymbols;

public class ManagedPdbSymbolReader : IManagedPdbSymbolReaderInternal
{
  [NotNull]
  private readonly ILogger myLogger = Logger.GetLogger<ManagedPdbSymbolReader>();

  private readonly DebugDataOrigin myOrigin;
  public DebugInfoType Type { get; }
  public IPathResolutionManager PathResolutionManager { get; }
  [NotNull]
  private readonly Dictionary<int, (IManagedSymbolDocument, HashSet<IManagedSymbolMethod>)> myDebugInfo;

  [NotNull]
  private readonly Dictionary<uint, IManagedSymbolMethod> myMethods;

  [NotNull]
  private readonly Dictionary<FileSystemPath, IManagedSymbolDocument> myUrlToDocument;

  public ManagedPdbSymbolReader([NotNull] DebugData debugData, DebugDataOrigin origin, DebugInfoType type, IPathResolutionManager pathConverter)
  {
    Type = type;
    PathResolutionManager = pathConverter;
    myOrigin = origin;
    myUrlToDocument = new Dictionary<FileSystemPath, IManagedSymbolDocument>();
    myDebugInfo = new Dictionary<int, (IManagedSymbolDocument, HashSet<IManagedSymbolMethod>)>();
    myMethods = new Dictionary<uint, IManagedSymbolMethod>();
    
    // BuildReader runs last, after every map and property it reads has been set.
    BuildReader(debugData);
    
  }

  public IManagedSymbolMethod GetMethod(uint token)
  {
    return myMethods.TryGetValue(token);
  }

  public IManagedSymbolDocument GetDocument(IUserDebugPath url)
  {
    if (myUrlToDocument.TryGetValue(FileSystemPath.TryParse(url.Path), out var document))
      return document;
    // Sources moved since the build: the session's resolvers map a symbol path to the user's path.
    return myUrlToDocument.Values.FirstOrDefault(x => url.Match(x.Url));
  }

  public IReadOnlyList<IManagedSymbolDocument> GetDocuments()
  {
    return myUrlToDocument.Values.ToArray();
  }

  public T TryGetUnmanagedReader<T>() where T : ISymUnmanagedReader
  {
    return default(T);
  }

  public IManagedSymbolDocument GetDocument(int index)
  {
    return !myDebugInfo.TryGetValue(index, out var tuple) ? null : tuple.Item1;
  }

  public IManagedSymbolMethod[] GetMethodsFromDocument(int index)
  {
    // Returns a new array copied from the set, or the shared empty array for an unknown index.
    return !myDebugInfo.TryGetValue(index, out var tuple) ? EmptyArray<IManagedSymbolMethod>.Instance : tuple.Item2.ToArray();
  }

  public void Dispose()
  {
    myDebugInfo.Clear();
    myUrlToDocument.Clear();
  }

  private void BuildReader([NotNull] DebugData debugData)
  {
    foreach (var debugMethod in debugData.Methods)
    {
      var managedPdbSymbolMethod = new ManagedPdbSymbolMethod(debugMethod, this);
      foreach (var index in debugMethod.SequencePointsDocumentIndices)
      {
        // Indices with no document in the debug data are skipped, so the method is not listed
        // under them.
        var data = debugData.TryGetDocument(index);
        if (data == null)
        {
          continue;
        }

        // A document is created only the first time its index is seen; later methods sharing that
        // index reuse the stored tuple.
        if (!myDebugInfo.TryGetValue(index, out var tuple))
        {
          var fullPath = FileSystemPath.TryParse(PathResolutionManager.ToManagedSymbolUrl(new SymbolUrl(data.URL)).ResolveUserPathOrConvertUrl().Path);
          // A path that cannot be resolved is only logged; the document is still stored by index
          // but cannot be found by path.
          if (fullPath.IsNullOrEmpty())
            myLogger.Warn("Could not resolve FullPath " + data.URL);

          var pdbDocument  = data.ToManagedPdbDocument(this, myOrigin);
          (PathResolutionManager as PathResolutionManager)?.AddDocument(pdbDocument);
          var methods = new  HashSet<IManagedSymbolMethod>();
          myDebugInfo[index] = tuple = (pdbDocument, methods);
          if (!fullPath.IsNullOrEmpty())
          {
            myUrlToDocument[fullPath] = pdbDocument;
          }
        }
        // The set ignores repeats, so a method whose indices are [0, 0, 1] is listed once under
        // document 0 and once under document 1.
        tuple.Item2.Add(managedPdbSymbolMethod);
      }

      // Every method is stored by token, even one with no documents; a later method with the same
      // token replaces an earlier one.
      myMethods[managedPdbSymbolMethod.Token] = managedPdbSymbolMethod;
    }
  }
}
