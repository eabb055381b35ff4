/*
 * Represents one source document of a soft-debugger session as an IManagedSymbolDocument with a
 * fixed list of method wrappers. The constructor accepts only embedded or PDB symbols. It converts
 * the source path through the session's path resolution manager and wraps every given MethodMirror
 * with a back reference to this document. The checksum is stored as passed and may be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using Mono.Debugger.Soft;

namespace Mono.Debugging.Soft.SoftDebuggerManagedSymbols
{
  public partial class SoftDebuggerManagedSymbolDocument : IManagedSymbolDocument
  {
    public DebugDataOrigin Origin => DebugDataOrigin.None;
    public IManagedSymbolUrl Url { get; }
    [CanBeNull]
    public byte[] Checksum { get; }
    public Guid CheckSumAlgorithmId => Guid.Empty;
    public IReadOnlyList<IManagedSymbolMethod> Methods { get; }

    public SoftDebuggerManagedSymbolDocument(
      [NotNull] ISymbolUrl sourcePath,
      [CanBeNull] byte[] checksum,
      [NotNull] MethodMirror[] methods,
      [NotNull] SoftDebuggerSession session)
    {
      // Any other symbols kind throws before any property is set, so no partial document is built.
      if (session.SymbolsKind != DebugSymbolsKind.Embedded && session.SymbolsKind != DebugSymbolsKind.Pdb)
        throw new ArgumentException($"Invalid {nameof(DebugSymbolsKind)} {session.SymbolsKind}");

      Url = session.PathResolutionManager.ToManagedSymbolUrl(sourcePath);
      Checksum = checksum;
      // Wrappers are created eagerly and receive this document while its constructor is still
      // running; they only store the reference for later use.
      Methods = methods.Select(x => new SoftDebuggerManagedSymbolMethod(x, this)).ToArray();
    }

    public override string ToString()
    {
      return this.GetPresentation();
    }
  }
}
