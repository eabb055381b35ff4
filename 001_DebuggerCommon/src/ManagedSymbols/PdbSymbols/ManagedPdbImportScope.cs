/*
 * Wraps a PDB import scope for the debugger's symbol model. The parent wrapper and the converted
 * import list are built on first access and kept in fields, and how each import is converted
 * depends on the debug info type passed in.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Debug;
using JetBrains.Metadata.Utils.PE.Directories;
using JetBrains.Util;
using Debugger.Common.Utils;

namespace Debugger.Common.ManagedSymbols.PdbSymbols;

public class ManagedPdbImportScope : IManagedImportScope
{
  [NotNull]
  private readonly ImportScope myImportScope;
  [CanBeNull]
  private IManagedImportScope myParent;

  [CanBeNull]
  private IReadOnlyList<IManagedImport> myImports;

  [NotNull]
  private readonly IManagedPdbSymbolReaderInternal myReader;
  private readonly DebugInfoType myDebugInfoType;

  public ManagedPdbImportScope([NotNull] ImportScope importScope, [NotNull] IManagedPdbSymbolReaderInternal reader, DebugInfoType debugInfoType)
  {
    myImportScope = importScope;
    myReader = reader;
    myDebugInfoType = debugInfoType;
  }

  public IManagedImportScope Parent
  {
    get
    {
      var parent = myImportScope.Parent;
      // Yields null at the root; otherwise the parent is built once and gets the same reader and
      // debug info type, so it converts imports the same way.
      return parent != null
        ? myParent ?? (myParent = new ManagedPdbImportScope(parent, myReader,myDebugInfoType))
        : null;
    }
  }

  public IReadOnlyList<IManagedImport> Imports => myImports ?? (myImports = ConvertToManagedImports(myImportScope));

  private IReadOnlyList<IManagedImport> ConvertToManagedImports(ImportScope importScope)
  {
    return importScope.Imports.Select(CreateManagedImport).ToIReadOnlyList();
  }

  private IManagedImport CreateManagedImport([NotNull] Import import)
  {
    // For any type but NONE, the import's alias, namespace and target type are copied as they
    // stand.
    if (myDebugInfoType != DebugInfoType.NONE)
      return new ManagedImport(import.Alias, import.TargetNamespace, null,import.TargetType);
    
    if (import.TargetNamespace == null)
    {
      return new ManagedImport(import.Alias, import.TargetNamespace, null, MetadataToken.Nil);
    }

    // Only NONE with a non-null namespace reaches here, and the namespace string is parsed into an
    // import.
    return import.TargetNamespace.ParseNamespace();
    
  }
}
