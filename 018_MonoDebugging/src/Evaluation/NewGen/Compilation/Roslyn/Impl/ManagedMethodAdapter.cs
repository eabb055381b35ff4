/*
 * Presents a method's managed debug symbols through the DiaSymReader ISymUnmanaged interfaces,
 * which the expression compiler uses to read scopes, locals and imported namespaces.
 * ManagedMethodAdapter wraps the method and builds ManagedScopeAdapter objects on demand; each
 * scope keeps the method and its parent adapter, so GetParent and GetMethod lead back up the tree.
 * Scopes wrap their locals in ManagedVariableAdapter and their import targets in
 * ManagedNamespaceAdapter. Members return HRESULTs: S_OK for answered queries, and E_NOTIMPL for
 * document-based lookups.
 */
using System;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using Microsoft.DiaSymReader;

namespace Mono.Debugging.Evaluation.NewGen.Compilation.Roslyn
{
  using Mono.Debugging.Evaluation.NewGen.Compilation.Roslyn.Impl;

  /// <summary>
  /// Shows a method's managed symbols through the native symbol reader's interfaces, which is how the expression
  /// compiler reads a method's scopes, local names and namespaces. Lookups by document are not offered.
  /// </summary>
  public class ManagedMethodAdapter : ISymUnmanagedMethod
  {
    private const int S_OK = 0;
    /// <summary>
    /// The standard E_NOTIMPL HRESULT; unchecked is needed because the value does not fit in a
    /// positive int.
    /// </summary>
    private const int E_NOTIMPL = unchecked((int) 0x80004001);

    public ManagedMethodAdapter([NotNull] IManagedSymbolMethod method)
    {
      Method = method;
    }

    [NotNull] public IManagedSymbolMethod Method { get; }

    public int GetToken(out int methodToken)
    {
      methodToken = (int) Method.Token;
      return S_OK;
    }

    public int GetSequencePointCount(out int count)
    {
      count = Method.SequencePoints.Count;
      return S_OK;
    }

    public int GetRootScope(out ISymUnmanagedScope scope)
    {
      // Each call builds a new adapter for the root scope with no parent, so repeated calls do not
      // return the same object.
      scope = new ManagedScopeAdapter(Method.RootScope, this, null);
      return S_OK;
    }

    /// <summary>
    /// The search descends from the root, at each level taking the first child whose half-open
    /// range [StartOffset, EndOffset) contains the offset, and stops where no child does. For
    /// example, with root [0,100), child [10,50) and grandchild [20,30), offset 25 yields the
    /// grandchild and offset 60 yields the root. The root itself is never checked against the
    /// offset, so some scope is always returned.
    /// </summary>
    public int GetScopeFromOffset(int offset, out ISymUnmanagedScope scope)
    {
      ManagedScopeAdapter current = null;
      for (var next = new ManagedScopeAdapter(Method.RootScope, this, null); next != null; )
      {
        current = next;
        var child = current.Scope.Children.FirstOrDefault(x => x.StartOffset <= offset && offset < x.EndOffset);
        // Each step passes the current adapter as parent, so GetParent on the result walks back
        // along the same path.
        next = child == null ? null : new ManagedScopeAdapter(child, this, current);
      }
      scope = current;
      return S_OK;
    }

    public int GetOffset(ISymUnmanagedDocument document, int line, int column, out int offset)
    {
      offset = 0;
      return E_NOTIMPL;
    }

    public int GetRanges(ISymUnmanagedDocument document, int line, int column, int bufferLength, out int count, int[] ranges)
    {
      count = 0;
      return E_NOTIMPL;
    }

    /// <summary>
    /// The method is reported as having no parameters, with success rather than an error code.
    /// </summary>
    public int GetParameters(int bufferLength, out int count, ISymUnmanagedVariable[] parameters)
    {
      count = 0;
      return S_OK;
    }

    public int GetNamespace(out ISymUnmanagedNamespace @namespace)
    {
      @namespace = null;
      return E_NOTIMPL;
    }

    public int GetSourceStartEnd(ISymUnmanagedDocument[] documents, int[] lines, int[] columns, out bool defined)
    {
      defined = false;
      return E_NOTIMPL;
    }

    public int GetSequencePoints(int bufferLength, out int count, int[] offsets, ISymUnmanagedDocument[] documents, int[] startLines, int[] startColumns,
      int[] endLines, int[] endColumns)
    {
      var points = Method.SequencePoints;
      // A zero buffer length is the size query: count becomes the total number of points and
      // nothing is written. Otherwise count is capped at the buffer length; for example, 10 points
      // with a buffer of 4 fill 4 entries.
      count = bufferLength == 0 ? points.Count : Math.Min(bufferLength, points.Count);
      for (var i = 0; i < count && bufferLength > 0; i++)
      {
        // Each output array is optional; a null array is skipped rather than written.
        if (offsets != null) offsets[i] = points[i].Offset;
        if (startLines != null) startLines[i] = points[i].StartLine;
        if (startColumns != null) startColumns[i] = points[i].StartColumn;
        if (endLines != null) endLines[i] = points[i].EndLine;
        if (endColumns != null) endColumns[i] = points[i].EndColumn;
      }
      return S_OK;
    }
  }
}

namespace Mono.Debugging.Evaluation.NewGen.Compilation.Roslyn.Impl
{

  internal class ManagedScopeAdapter : ISymUnmanagedScope
  {
    private const int S_OK = 0;
    private readonly ManagedMethodAdapter myMethod;
    private readonly ManagedScopeAdapter myParent;

    public ManagedScopeAdapter([NotNull] IManagedLocalScope scope, [NotNull] ManagedMethodAdapter method, [CanBeNull] ManagedScopeAdapter parent)
    {
      Scope = scope;
      myMethod = method;
      myParent = parent;
    }

    [NotNull] public IManagedLocalScope Scope { get; }

    public int GetMethod(out ISymUnmanagedMethod method)
    {
      method = myMethod;
      return S_OK;
    }

    public int GetParent(out ISymUnmanagedScope scope)
    {
      scope = myParent;
      return S_OK;
    }

    public int GetChildren(int bufferLength, out int count, ISymUnmanagedScope[] children)
    {
      // Child adapters are created with this scope as their parent, which keeps GetParent
      // consistent with GetScopeFromOffset.
      Scope.Children.FlowTo(children, bufferLength, out count, x => (ISymUnmanagedScope) new ManagedScopeAdapter(x, myMethod, this));
      return S_OK;
    }

    public int GetStartOffset(out int offset)
    {
      offset = Scope.StartOffset;
      return S_OK;
    }

    public int GetEndOffset(out int offset)
    {
      offset = Scope.EndOffset;
      return S_OK;
    }

    public int GetLocalCount(out int count)
    {
      count = Scope.LocalVariables.Length;
      return S_OK;
    }

    public int GetLocals(int bufferLength, out int count, ISymUnmanagedVariable[] locals)
    {
      // Every local is paired with this scope, which is where its start and end offsets come from.
      Scope.LocalVariables.FlowTo(locals, bufferLength, out count, x => (ISymUnmanagedVariable) new ManagedVariableAdapter(x, Scope));
      return S_OK;
    }

    public int GetNamespaces(int bufferLength, out int count, ISymUnmanagedNamespace[] namespaces)
    {
      // A scope with no import scope reports no namespaces. Imports without a target namespace are
      // dropped before the buffer is filled.
      var imports = Scope.ImportScope?.Imports ?? new IManagedImport[0];
      imports.Where(x => x.TargetNamespace != null).ToArray()
        .FlowTo(namespaces, bufferLength, out count, x => (ISymUnmanagedNamespace) new ManagedNamespaceAdapter(x.TargetNamespace));
      return S_OK;
    }
  }

  /// <summary>A local by its name and IL slot; its address kind is "IL local slot".</summary>
  internal class ManagedVariableAdapter : ISymUnmanagedVariable
  {
    /// <summary>
    /// Locals report no attributes, an empty signature, and an address made of the kind below plus
    /// the IL slot in field 1, with fields 2 and 3 set to zero.
    /// </summary>
    private const int S_OK = 0;
    private const int AddressKindILOffset = 1;
    private readonly IManagedLocalVariable myVariable;
    private readonly IManagedLocalScope myScope;

    public ManagedVariableAdapter([NotNull] IManagedLocalVariable variable, [NotNull] IManagedLocalScope scope)
    {
      myVariable = variable;
      myScope = scope;
    }

    public int GetName(int bufferLength, out int count, char[] name) => InteropUtil.StringToBuffer(myVariable.Name, bufferLength, out count, name);

    public int GetAttributes(out int attributes)
    {
      attributes = 0;
      return S_OK;
    }

    public int GetSignature(int bufferLength, out int count, byte[] signature)
    {
      count = 0;
      return S_OK;
    }

    public int GetAddressKind(out int kind)
    {
      kind = AddressKindILOffset;
      return S_OK;
    }

    public int GetAddressField1(out int value)
    {
      value = myVariable.IlIndex;
      return S_OK;
    }

    public int GetAddressField2(out int value)
    {
      value = 0;
      return S_OK;
    }

    public int GetAddressField3(out int value)
    {
      value = 0;
      return S_OK;
    }

    /// <summary>
    /// A local's live range is taken as the full range of the scope it was listed under.
    /// </summary>
    public int GetStartOffset(out int offset)
    {
      offset = myScope.StartOffset;
      return S_OK;
    }

    public int GetEndOffset(out int offset)
    {
      offset = myScope.EndOffset;
      return S_OK;
    }
  }

  internal class ManagedNamespaceAdapter : ISymUnmanagedNamespace
  {
    private readonly string myName;

    public ManagedNamespaceAdapter([NotNull] string name)
    {
      myName = name;
    }

    public int GetName(int bufferLength, out int count, char[] name) => InteropUtil.StringToBuffer(myName, bufferLength, out count, name);

    /// <summary>
    /// Namespaces are flat here: none contain nested namespaces or variables, and both queries
    /// succeed with a count of zero.
    /// </summary>
    public int GetNamespaces(int bufferLength, out int count, ISymUnmanagedNamespace[] namespaces)
    {
      count = 0;
      return 0;
    }

    public int GetVariables(int bufferLength, out int count, ISymUnmanagedVariable[] variables)
    {
      count = 0;
      return 0;
    }
  }
}
