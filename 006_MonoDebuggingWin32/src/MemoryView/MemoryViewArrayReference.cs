/*
 * Presents an array object found at a raw address in target memory. The constructor asks the
 * debugger process for the array's layout, reads the element count and the size of each dimension
 * from the object's own memory, and resolves the element type and layout. It then hands everything
 * to a MemoryViewArrayElementGroup, which serves the paged children. Presentation text and child
 * listing are delegated to that group.
 */
using System;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.UI.Interop;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Win32.MemoryView
{
  public class MemoryViewArrayReference : MemoryViewBaseReference
  {
    private readonly int[] ranks;
    private readonly MemoryViewArrayElementGroup arrayElementGroup;
    
    public MemoryViewArrayReference(
      ulong address,
      string name,
      IObjectValueSource<CorEvaluationContext> parentSource,
      CorEvaluationContext context,
      CorObjectAdaptor adaptor,
      ICorDebugProcess5 process,
      COR_TYPEID typeId,
      COR_TYPE_LAYOUT layout,
      ulong objectSize)
      : base(address, name, parentSource, context, adaptor, process, typeId, layout, objectSize)
    {
      COR_ARRAY_LAYOUT arrayLayout;
      // The array layout gives the offsets of the count, the dimension sizes and the first
      // element, relative to the object address.
      HResultsEx.AssertSucceeded(process.GetArrayLayout(typeId, out arrayLayout), "ArrayLayout fail");
      ICorDebugType type;
      HResultsEx.AssertSucceeded(process.GetTypeForTypeID(arrayLayout.componentID, out type), "GetTypeForTypeID failed");
      
      var arrayRank = arrayLayout.numRanks;
      // Reads a 4-byte unsigned count at the layout's count offset from the object address.
      var arraySize = ReadUintParameterAtAddress((int) arrayLayout.countOffset);
      
      ranks = new int[arrayRank];
      for (int i = 0; i < arrayRank; i++)
      {
        // Dimension sizes are stored back to back, rankSize bytes apart. With rankSize 4,
        // dimension 1 is read at rankOffset + 4.
        var dimensionSizeValue = ReadUintParameterAtAddress((int) (arrayLayout.rankOffset + i * arrayLayout.rankSize));
        ranks[i] = (int) dimensionSizeValue;
      }

      uint elementSize = arrayLayout.elementSize;
      var firstElementOffset = arrayLayout.firstElementOffset;
      var elementType = arrayLayout.componentType;
      var elementId = arrayLayout.componentID;

      COR_TYPE_LAYOUT elementLayout;
      // The element layout is needed so that each element reference can read its value from
      // memory.
      HResultsEx.AssertSucceeded(process.GetTypeLayout(elementId, out elementLayout), "GetTypeLayout failed");
      // The first element's absolute address is the object address plus firstElementOffset. The
      // group adds element offsets to this.
      arrayElementGroup = new MemoryViewArrayElementGroup(adaptor, context, parentSource, ranks, type, (int) elementSize,
        address + firstElementOffset, elementType, elementId, arraySize, elementLayout, process);
    }

    public override string GetPresentationValue()
    {
      return arrayElementGroup.GetPresentationName();
    }

    public override ObjectValue GetValue(ObjectPath path, IEvaluationOptions options)
    {
      // The array is reported with the dimension sizes read from memory. Its children come from
      // OnGetChildren, not from this value.
      return ObjectValue.CreateArray(this, ObjectPath.CreatePath(this), new TypePresentation(TypeName), ranks, ObjectValueFlags.Array, null);
    }

    protected override ObjectValue[] OnGetChildren(ObjectPath path, int index, int count, CorEvaluationContext context)
    {
      return arrayElementGroup.GetChildren(path, index, count, context.Options);
    }
  }
}
