/*
 * Describes one loaded method and maps native code offsets back to source positions. The
 * constructor takes name parts and the token from a MethodLoad, reads the method's sequence points
 * from the module PDB and registers itself in the module's Methods. After SetOffsets supplies
 * paired IL and native offset tables, GetStackFrame turns a native offset into an IL range. It
 * then searches the sequence points by the range's end and takes the first non-hidden one from the
 * nearest point not above that end onward. It builds a frame with the document and position, or a
 * frame with only the method when no point matches.
 */
using System;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Metadata;
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Debug;
using JetBrains.Util;

namespace DORSANEX.Plugin.Implementation.Inspector
{
  public class RuntimeMethod
  {
    [NotNull] private readonly RuntimeModule myRuntimeModule;

    /// <summary>
    /// Index-aligned with myNativeOffsets, so entry i is the IL offset for native offset i; both
    /// stay null until SetOffsets.
    /// </summary>
    [CanBeNull]
    private int[] myIlOffsets;

    [CanBeNull]
    private int[] myNativeOffsets;

    public Method Method { get; }
    public MetadataToken Token { get; }

    private readonly JetBrains.Metadata.Debug.SequencePoint[] mySequencePoints;


    public RuntimeMethod([NotNull] MethodLoad methodLoad, [NotNull] RuntimeModule runtimeModule)
    {
      myRuntimeModule = runtimeModule ?? throw new ArgumentNullException(nameof(runtimeModule));
      Method = new Method(runtimeModule.Module, new MethodNameParts(methodLoad.NamespaceAndType, methodLoad.Name, methodLoad.Signature));
      mySequencePoints = runtimeModule.ModulePdb.GetSequencePoints(new MetadataToken(methodLoad.Token));
      Token = new MetadataToken(methodLoad.Token);

      // Every construction adds this instance to the module's list.
      runtimeModule.Methods.Add(this);
    }

    public void SetOffsets([NotNull] int[] ilOffsets, [NotNull] int[] nativeOffsets)
    {
      myIlOffsets = ilOffsets;
      myNativeOffsets = nativeOffsets;
    }

    public StackFrame GetStackFrame(int nativeOffset)
    {
      var sequencePoint = GetSequencePoint(GetIlOffsetRange(nativeOffset));
      // With no usable sequence point the frame names the method but has no document or position.
      if (sequencePoint == null)
      {
        return new StackFrame(Method, null, null);
      }

      var document = myRuntimeModule.ModulePdb.GetDebugDocument(sequencePoint.DocumentIndex);
      var runtimeSequencePoint = new DocumentPosition
                                 {
                                   StartLine = (int) sequencePoint.StartLine,
                                   StartColumn = (int) sequencePoint.StartColumn,
                                   EndLine = (int) sequencePoint.EndLine,
                                   EndColumn = (int) sequencePoint.EndColumn
                                 };

      var sequencePointModel = new Model.SequencePoint(runtimeSequencePoint, document);
      return new StackFrame(Method, document, sequencePointModel);
    }

    private Pair<int, int> GetIlOffsetRange(int nativeOffset)
    {
      if (myIlOffsets == null || myNativeOffsets == null)
      {
        // With no offset tables yet, the empty pair is used for the search.
        return Pair<int, int>.Empty;
      }

      // Picks the largest index whose native offset is strictly below nativeOffset, moving only
      // past ascending entries; with native [0,10,20] and nativeOffset 15, last becomes 1 and the
      // range is (il[1], il[2]); nativeOffset 10 keeps last at 0.
      int last = 0;
      for (var index = 1; index < myNativeOffsets.Length; index++)
      {
        if (nativeOffset > myNativeOffsets[index] && myNativeOffsets[last] < myNativeOffsets[index])
        {
          last = index;
        }
      }

      // At the final entry there is no next IL offset, so the range collapses to (il[last],
      // il[last]).
      return new Pair<int, int>(myIlOffsets[last], last == myIlOffsets.Length - 1 ? myIlOffsets[last] : myIlOffsets[last + 1]);
    }

    [CanBeNull]
    private JetBrains.Metadata.Debug.SequencePoint GetSequencePoint(Pair<int, int> ilOffsetRange)
    {
      if (mySequencePoints == null || mySequencePoints.IsEmpty())
      {
        return null;
      }

      // Finds the point with the largest IlOffset not above the range end, or index 0 if every
      // point lies above it.
      var searchResult = mySequencePoints.BinarySearch(ilOffsetRange.Second, sp => (int)sp.IlOffset);
      var offset = searchResult.NearestIndexNotAboveTargetOrFirst;

      // Hidden points carry no source line, so the search moves forward to the next visible one.
      for (var index = offset; index < mySequencePoints.Length; index++)
      {
        if (!mySequencePoints[index].IsHidden)
        {
          return mySequencePoints[index];
        }
      }

      return null;
    }

    public override string ToString()
    {
      // A null name yields an empty string.
      return Method.NameParts.Name ?? "";
    }
  }
}
