/*
 * Builds a tree of local-variable scopes for one method from its flat list of MDB code blocks and
 * their locals. A synthetic root block covering the whole method is put in front of the method's
 * blocks, which are copied with indices shifted up by one. GetRootScope then walks this array with
 * a shared cursor, nests each block under the most recent block whose offset range contains it,
 * and attaches the locals recorded for each block index. Parent links are filled in after each
 * level of children is built.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util;
using Mono.CompilerServices.SymbolWriter;
using Debugger.Common.ManagedSymbols;

namespace Mono.Debugging.Soft.MdbSymbols
{
  internal class MdbLocalScopeProcessor
  {
    private readonly ManagedMdbSymbolMethod myMethod;
    /// <summary>
    /// Blocks are kept in the order GetCodeBlocks yields them. Nesting comes from this order plus
    /// offset containment, not from each block's Parent value.
    /// </summary>
    private readonly CodeBlockEntry[] myCodeBlockEntries;
    /// <summary>
    /// Locals are grouped by their BlockIndex, and GetChildren looks them up with each block's
    /// renumbered Index.
    /// </summary>
    private readonly OneToListMap<int, LocalVariableEntry> myIndexToLocalVariables;
    /// <summary>
    /// Cursor into myCodeBlockEntries, shared by every level of the GetChildren recursion. It
    /// starts at -1 because each GetChildren call increments it first. It is never reset, so a
    /// second GetRootScope call finds the array exhausted and returns the dummy scope.
    /// </summary>
    private int myCurBlockIndex;

    public MdbLocalScopeProcessor(ManagedMdbSymbolMethod method)
    {
      myMethod = method;
      myCodeBlockEntries = GetCodeBlocks(method.MethodEntry).ToArray();
      var locals = method.MethodEntry.GetLocals();
      myIndexToLocalVariables = new OneToListMap<int, LocalVariableEntry>();
      foreach (var local in locals)
        myIndexToLocalVariables.Add(local.BlockIndex, local);
      myCurBlockIndex = -1;
    }

    private static IEnumerable<CodeBlockEntry> GetCodeBlocks(MethodEntry method)
    {
      var root = new CodeBlockEntry(0, -1, CodeBlockEntry.Type.Lexical, 0);
      // The end offset int.MaxValue - 1 still lies inside the int.MaxValue range that GetRootScope
      // passes, so the root is accepted as the top-level block.
      root.Close(int.MaxValue - 1);// decrease on one for Mono's underflow in ReadRangeEntries
      yield return root;
      foreach (var cb in method.GetCodeBlocks())
      {
        // Each block is copied with Index + 1 so the synthetic root can own index 0. Parent, type
        // and offsets are kept as read.
        var newCb = new CodeBlockEntry(cb.Index + 1, cb.Parent, cb.BlockType, cb.StartOffset);
        newCb.Close(cb.EndOffset);
        yield return newCb;
      }
    }
    
    public IManagedLocalScope GetRootScope()
    {
      IManagedLocalScope root = GetChildren(0, int.MaxValue).FirstOrDefault();
      return root ?? new ManagedMdbLocalScopeDummy(myMethod);
    }

    /// <summary>
    /// Collects, as siblings, the consecutive blocks from the cursor onward that lie within [start,
    /// end], and recurses into each one for its own children. For example, root[0,MaxValue-1],
    /// A[0,10], B[2,5], C[12,20] give root→{A→{B}, C}: inside A's call, C fails because 10 &lt; 20,
    /// so the cursor steps back and the root level picks C up as A's sibling.
    /// </summary>
    private ManagedMdbLocalScope[] GetChildren(int start, int end)
    {
      myCurBlockIndex++;
      if (myCurBlockIndex >= myCodeBlockEntries.Length)
        return EmptyArray<ManagedMdbLocalScope>.Instance;

      var locals = new List<ManagedMdbLocalScope>();
      while (myCurBlockIndex < myCodeBlockEntries.Length)
      {
        var block = GetCurrentBlock();
        // A block that starts before start or ends after end is not nested here. Stepping the
        // cursor back leaves that block for the caller's loop, which reaches it again after its
        // own increment.
        if (start > block.StartOffset || end < block.EndOffset)
        {
          myCurBlockIndex--;
          break;
        }

        // Children are built before the scope itself. This consumes every block nested in this one
        // and leaves the cursor on the last block consumed.
        var children = GetChildren(block.StartOffset, block.EndOffset);
        var variables = myIndexToLocalVariables[block.Index]
          .Select(x => new ManagedMdbLocalVariable(x)).ToArray();
        var scope = new ManagedMdbLocalScope(
          block.StartOffset, block.EndOffset, 
          children, variables, myMethod, null, null);
        // Parent can't be passed to the constructor because the children exist first, so it is set
        // here through the internal setter.
        foreach (var child in children)
          child.Parent = scope;
          
        locals.Add(scope);

        // Step past the last block consumed before testing the next candidate sibling.
        myCurBlockIndex++;
      }

      return locals.ToArray();
    }

    private CodeBlockEntry GetCurrentBlock()
    {
      return myCodeBlockEntries[myCurBlockIndex];
    }
  }

  /// <summary>
  /// A scope node that is fixed after construction except for Parent, which MdbLocalScopeProcessor
  /// sets afterwards. That processor always passes null for ImportScope.
  /// </summary>
  public class ManagedMdbLocalScope : IManagedLocalScope
  {
    public int StartOffset { get; }
    public int EndOffset { get; }
    public IManagedLocalScope[] Children { get; }
    public IManagedLocalVariable[] LocalVariables { get; }
    public IManagedSymbolMethod Method { get; }
    public IManagedLocalScope Parent { get; internal set; }
    public IManagedImportScope ImportScope { get; }

    public ManagedMdbLocalScope(
      int startOffset, int endOffset, IManagedLocalScope[] children,
      IManagedLocalVariable[] localVariables, IManagedSymbolMethod method,
      IManagedLocalScope parent, IManagedImportScope importScope)
    {
      StartOffset = startOffset;
      EndOffset = endOffset;
      Children = children;
      LocalVariables = localVariables;
      Method = method;
      Parent = parent;
      ImportScope = importScope;
    }
  }
  
  public class ManagedMdbLocalVariable : IManagedLocalVariable
  {
    private readonly LocalVariableEntry myEntry;

    public string Name => myEntry.Name;
    /// <summary>
    /// Exposes the entry's Index as read from the symbol file.
    /// </summary>
    public int IlIndex => myEntry.Index;

    public ManagedMdbLocalVariable(LocalVariableEntry entry)
    {
      myEntry = entry;
    }
  }
}
