/*
 * Presents a local scope of the unmanaged Windows PDB reader through IManagedLocalScope, so
 * callers can walk its tree like other symbol scopes. The method and parent are fixed at
 * construction. Children are built with this wrapper as their parent and the same method, so every
 * scope in a tree built from one root shares one method wrapper.
 */
using System.Linq;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using Microsoft.DiaSymReader;

namespace Debugger.Common.ManagedSymbols.UnmangedSymbols
{
  /// <summary>
  /// A local scope of the native reader; children, locals and the using namespaces are read on first use and cached.
  /// </summary>
  public class SymUnmanagedScopeWrapper : IManagedLocalScope
  {
    private readonly ISymUnmanagedScope myScope;
    private IManagedLocalScope[] myChildren;
    private IManagedLocalVariable[] myLocalVariables;
    private IManagedImportScope myImportScope;

    /// <summary>
    /// The parent is null for a root scope; only Children passes a non-null one.
    /// </summary>
    public SymUnmanagedScopeWrapper([NotNull] ISymUnmanagedScope scope, [NotNull] SymUnmanagedMethodWrapper method, [CanBeNull] IManagedLocalScope parent = null)
    {
      myScope = scope;
      Method = method;
      Parent = parent;
    }

    public int StartOffset => myScope.GetStartOffset();
    public int EndOffset => myScope.GetEndOffset();

    /// <summary>
    /// The cast cannot fail, because the constructor only accepts a SymUnmanagedMethodWrapper as
    /// the method.
    /// </summary>
    public IManagedLocalScope[] Children =>
      myChildren ?? (myChildren = myScope.GetChildren().Select(x => (IManagedLocalScope) new SymUnmanagedScopeWrapper(x, (SymUnmanagedMethodWrapper) Method, this)).ToArray());

    /// <summary>
    /// Each local keeps the native reader's name and slot number as its IL index.
    /// </summary>
    public IManagedLocalVariable[] LocalVariables =>
      myLocalVariables ?? (myLocalVariables = myScope.GetLocals().Select(x => (IManagedLocalVariable) new LocalVariable(x.GetName(), x.GetSlot())).ToArray());

    public IManagedSymbolMethod Method { get; }
    public IManagedLocalScope Parent { get; }

    /// <summary>
    /// The namespaces a Windows PDB records on the scope, parsed as imports.
    /// </summary>
    public IManagedImportScope ImportScope =>
      myImportScope ?? (myImportScope = new SimpleManagedImportScope(myScope.GetNamespaces().Select(x => x.GetName().ParseNamespace())));

    private sealed class LocalVariable : IManagedLocalVariable
    {
      public LocalVariable(string name, int ilIndex)
      {
        Name = name;
        IlIndex = ilIndex;
      }

      public string Name { get; }
      public int IlIndex { get; }
    }
  }
}
