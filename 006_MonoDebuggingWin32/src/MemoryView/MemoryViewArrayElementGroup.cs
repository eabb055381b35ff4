/*
 * Shows the elements of a multi-dimensional array as typed values read straight from target
 * memory, rather than through managed evaluation. Indices from a path, or from the range paging of
 * the base group, are turned into a row-major element number, then into an address from the first
 * element's address and the element size. A reference is built for that address, and its value is
 * returned. Child groups get the same layout fields, so every nested group computes addresses
 * against the same array. Editing values is not supported.
 */
using System;
using System.Collections.Generic;
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Win32.MemoryView
{
  /// <summary>
  /// Element kind, type ID and layout are passed on unchanged to each element reference, which uses
  /// them to decide how to read the memory at an element's address.
  /// </summary>
  internal class MemoryViewArrayElementGroup : ArrayElementGroupBase<CorEvaluationContext,ICorDebugType, ICorValue>
  {
    private readonly ICorDebugType elementType;
    private readonly int elementSize;
    private readonly ulong firstElementAddress;
    private readonly CorElementType corElementType;
    private readonly COR_TYPEID elementTypeId;
    private readonly uint size;
    private readonly COR_TYPE_LAYOUT elementLayout;
    private readonly ICorDebugProcess5 process;
    private readonly CorObjectAdaptor adaptor;
    private readonly int ranksNumber;

    /// <summary>
    /// Top-level group: chains with an empty base-index prefix, so the group covers the whole
    /// array.
    /// </summary>
    public MemoryViewArrayElementGroup(CorObjectAdaptor adapter, CorEvaluationContext context, 
      IDebuggerHierarchicalObject parentSource, int[] ranks, ICorDebugType elementType,
      int elementSize, ulong firstElementAddress, CorElementType corElementType, COR_TYPEID elementTypeId,
      uint size, COR_TYPE_LAYOUT elementLayout, ICorDebugProcess5 process) : this(adapter, context, new int[0], parentSource, ranks, 
      elementType, elementSize, firstElementAddress, corElementType, elementTypeId, size, elementLayout, process)
    {
    }

    /// <summary>
    /// Passes 0 and -1 as the range bounds and leaves their meaning to the base class.
    /// </summary>
    public MemoryViewArrayElementGroup(CorObjectAdaptor adapter, CorEvaluationContext context, int[] baseIndices, 
      IDebuggerHierarchicalObject parentSource, int[] ranks, ICorDebugType elementType, 
      int elementSize, ulong firstElementAddress, CorElementType corElementType, COR_TYPEID elementTypeId, 
      uint size, COR_TYPE_LAYOUT elementLayout, ICorDebugProcess5 process)
      : this(adapter, context, baseIndices, 0, -1, parentSource, ranks, elementType, elementSize, firstElementAddress, corElementType, elementTypeId, size, elementLayout, process)
    {
    }

    public MemoryViewArrayElementGroup(CorObjectAdaptor adapter, CorEvaluationContext context, int[] baseIndices, int firstIndex, int lastIndex,
      IDebuggerHierarchicalObject parentSource, int[] ranks, ICorDebugType elementType, int elementSize, ulong firstElementAddress, 
      CorElementType corElementType, COR_TYPEID elementTypeId, uint size, COR_TYPE_LAYOUT elementLayout, ICorDebugProcess5 process) 
      : base(adapter, context, ranks, baseIndices, firstIndex, lastIndex, parentSource)
    {
      this.adaptor = adapter;
      this.elementType = elementType;
      this.elementSize = elementSize;
      this.firstElementAddress = firstElementAddress;
      this.corElementType = corElementType;
      this.elementTypeId = elementTypeId;
      this.size = size;
      this.elementLayout = elementLayout;
      this.process = process;
      // Read from the inherited dimensions after the base constructor has stored the ranks. Index
      // checks and lower bounds depend on it.
      ranksNumber = dimensions.Length;
    }
    
    /// <summary>
    /// Range subgroup. The incoming adapter parameter is ignored in favour of the stored adaptor,
    /// so all groups share one adaptor.
    /// </summary>
    protected override ArrayElementGroupBase<CorEvaluationContext, ICorDebugType, ICorValue> GetChildArrayElementGroup(IObjectValueAdaptor<CorEvaluationContext, ICorDebugType, ICorValue> adapter, 
      CorEvaluationContext cctx, int[] baseIndices, int from, int to, IDebuggerHierarchicalObject parentSource)
    {
      return new MemoryViewArrayElementGroup(adaptor, cctx, baseIndices, from, to, parentSource, dimensions, elementType, elementSize,
        firstElementAddress, corElementType, elementTypeId, size, elementLayout, process);
    }

    /// <summary>
    /// Subgroup for a deeper index prefix. It rebuilds the group with the same memory layout, so
    /// children address the same elements.
    /// </summary>
    protected override ArrayElementGroupBase<CorEvaluationContext, ICorDebugType, ICorValue> GetChildArrayElementGroup(IObjectValueAdaptor<CorEvaluationContext, ICorDebugType, ICorValue> adaptor, CorEvaluationContext cctx, int[] currentIndex, IDebuggerHierarchicalObject parentSource)
    {
      return new MemoryViewArrayElementGroup(this.adaptor, cctx, currentIndex, parentSource, dimensions, elementType,
        elementSize, firstElementAddress, corElementType, elementTypeId, size, elementLayout, process);
    }

    protected override int[] GetLowerBounds()
    {
      // The bounds are all zero and there is one per rank. Memory-view arrays are therefore always
      // treated as zero-based, which matches the offset arithmetic in CountElementOffset.
      return new int[ranksNumber];
    }
    
    public override ObjectValue GetValue(ObjectPath path, IEvaluationOptions options)
    {
      // The last path segment holds the element's index string. It is parsed into one index per
      // rank before validation.
      var indices = ArrayValueUtil.StringToIndices(path.LastName);
      return GetObjectAtIndex(indices, path.LastName);
    }

    private ObjectValue GetObjectAtIndex(int[] indices, string name)
    {
      // Validation runs first, so an out-of-range index throws before any memory address is
      // computed.
      CheckIndicesValidity(indices);
      ulong countElementOffset = CountElementOffset(indices);
      return GetObjectAtOffset(countElementOffset, name);
    }

    private ObjectValue GetObjectAtOffset(ulong countElementOffset, string name)
    {
      // Byte address of the element: with elementSize 8 and element number 9, the address is
      // firstElementAddress + 72.
      ulong address = firstElementAddress + (ulong)elementSize * countElementOffset;
      // The group itself is passed as parent, and the reference gets the presentation name as its
      // name.
      var memoryViewReference = MemoryViewReferenceUtils.GetMemoryViewReference(address, corElementType, elementTypeId,
        elementLayout, name, this, Context, adaptor, process, 0);
      // The reference is evaluated at once against its own path, using this group's evaluation
      // options.
      return memoryViewReference.GetValue(ObjectPath.CreatePath(memoryViewReference), context.Options);
    }

    protected override ObjectValue[] GetObjectValuesFromRange(CorEvaluationContext cctx, int[] currentIndex, int offset, int count, ObjectPath newPath)
    {
      var objects = new List<ObjectValue>();
      // The flat offset of the starting index. Each next element in the loop is one element
      // further in memory.
      ulong elementOffset = CountElementOffset(currentIndex);
      int[] buf = new int[currentIndex.Length];
      // A copy, so the caller's index array is not changed while names are generated.
      Array.Copy(currentIndex, buf, currentIndex.Length);
      
      for (int i = 0; i < count; i++)
      {
        objects.Add(GetObjectAtOffset(elementOffset + (ulong)i, ArrayValueUtil.IndicesToPresentationString(buf)));
        // Only the last index component is advanced for the display name. The memory offset
        // advances separately by one element per step.
        buf[buf.Length - 1]++;
      }

      return objects.ToArray();
    }

    protected override ObjectValue[] OnGetArrayAdapterChildren(CorEvaluationContext ctx, int[] idx, int firstItemIndex, int count, string arrayIndexPart)
    {
      var objects = new List<ObjectValue>();
      int[] buf = new int[idx.Length];
      Array.Copy(idx, buf, idx.Length);
      
      for (int i = 0; i < count; i++)
      {
        // The address comes from firstItemIndex alone, treated as a flat element number. The idx
        // array only seeds the display names.
        objects.Add(GetObjectAtOffset((ulong)(firstItemIndex + i), 
          ArrayValueUtil.IndicesToPresentationString(buf)));
        buf[buf.Length - 1]++;
      }

      return objects.ToArray();
    }

    private void CheckIndicesValidity(int[] indices)
    {
      // The rank count must match exactly. A one-index path against a 2-D array throws rather than
      // guessing.
      if (indices.Length != ranksNumber)
        throw new IndexOutOfRangeException($"Ranks number mismatch: expected value - {ranksNumber}, actual - {indices.Length}");
      for (int i = 0; i < indices.Length; i++)
      {
        // Each index must lie in [0, dimension). For dims [3,4], index [3,0] throws on dimension
        // 0.
        if (indices[i] < 0 || indices[i] >= dimensions[i])
          throw new IndexOutOfRangeException($"Dimension {i} is out of range: actual value is {indices[i]} should be non-negative and less than {dimensions[i]}");
      }
    }

    /// <summary>
    /// Row-major flattening: the last index varies fastest. For dims [3,4] and indices [2,1], step
    /// 1 gives offset 1 and then step 4 adds 8, for 9.
    /// </summary>
    private ulong CountElementOffset(int[] indices)
    {
      ulong countElementOffset = 0;
      ulong countOffsetStep = 1;
      for (int i = indices.Length - 1; i >= 0; i--)
      {
        countElementOffset += (ulong)indices[i] * countOffsetStep;
        countOffsetStep *= (ulong) dimensions[i];
      }

      return countElementOffset;
    }

    /// <summary>
    /// The memory view is read-only. Writing values is rejected.
    /// </summary>
    public override ValuePresentation SetValue(ObjectPath path, string value, IEvaluationOptions options)
    {
      throw new NotSupportedException();
    }

    public override IRawValue GetRawValue(ObjectPath path, IEvaluationOptions options)
    {
      throw new NotSupportedException();
    }

    public override void SetRawValue(ObjectPath path, IRawValue value, IEvaluationOptions options)
    {
      throw new NotSupportedException();
    }
  }
}
