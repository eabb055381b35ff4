/*
 * Wraps a PDB local scope, exposing its IL offset range, child scopes, locals, owning method,
 * parent and import scope as managed wrappers. Each wrapper is built on first access and cached,
 * and every new wrapper gets the same internal reader, so all symbol lookups go through one
 * reader.
 */
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;

namespace Debugger.Common.ManagedSymbols.PdbSymbols;

public class ManagedPdbLocalScope : IManagedLocalScope
{
  [NotNull]
  private readonly IManagedPdbSymbolReaderInternal myInternalReader;
  [NotNull]
  private readonly LocalScope myLocalScope;
  private IManagedLocalVariable[] myLocalVariables;
  [CanBeNull]
  private IManagedLocalScope[] myChildren;
  [CanBeNull]
  private IManagedSymbolMethod myMethod;
  [CanBeNull]
  private IManagedLocalScope myParent;
  [CanBeNull]
  private IManagedImportScope myImportScope;
  public ManagedPdbLocalScope([NotNull] LocalScope localScope, [NotNull] IManagedPdbSymbolReaderInternal internalReader)
  {
    myInternalReader = internalReader;
    myLocalScope = localScope;
  }

  public int StartOffset => myLocalScope.StartOffset;

  public int EndOffset => myLocalScope.EndOffset;

  /// <summary>
  /// Children keep the order of SortedChildScopes; the array is built once, so later reads return
  /// the same instances.
  /// </summary>
  public IManagedLocalScope[] Children => myChildren ??
                                          (myChildren = myLocalScope.SortedChildScopes.Select(scope => new ManagedPdbLocalScope(scope, myInternalReader)).ToArray());

  public IManagedLocalVariable[] LocalVariables => myLocalVariables ??
                                               (myLocalVariables =
                                                 myLocalScope.LocalVariables.Select(variable => new ManagedPdbLocalVariable(variable)).ToArray());

  /// <summary>
  /// The owning method wrapper is created per scope instance and is not shared with the method
  /// wrapper that produced this scope.
  /// </summary>
  public IManagedSymbolMethod Method => myMethod ?? (myMethod = new ManagedPdbSymbolMethod(myLocalScope.Method, myInternalReader));

  public IManagedLocalScope Parent
  {
    get
    {
      var parent = myLocalScope.Parent;
      return parent != null
        ? myParent ?? (myParent = new ManagedPdbLocalScope(parent, myInternalReader))
        : null;
    }
  }

  public IManagedImportScope ImportScope
  {
    get
    {
      var scope = myLocalScope.ImportScope;
      return scope != null
        ? myImportScope ?? (myImportScope = new  ManagedPdbImportScope(scope, myInternalReader, myInternalReader.Type))
        : null;
    }
  }
}
