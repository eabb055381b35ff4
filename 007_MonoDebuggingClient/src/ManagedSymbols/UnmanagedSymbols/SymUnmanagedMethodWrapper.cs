/*
 * Wraps one unmanaged symbol method and lazily builds its sequence points, local scopes, async
 * stepping data and state machine hoisted-local scopes. The documents a method belongs to come
 * from the owning reader's token index. These are used to attach each sequence point to its
 * document. Hoisted scopes are read in one of two ways. For portable PDBs, they come from the
 * custom debug information in portable metadata, with edit-and-continue mapping of the method
 * handle. Otherwise, they come from the Windows PDB custom debug info bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.Debugging;
using Microsoft.DiaSymReader;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Debug.Pdb;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Metadata.Utils;
using JetBrains.Metadata.Utils.PE.Directories;
using JetBrains.Util;
using BlobReader = System.Reflection.Metadata.BlobReader;
using MetadataReader = System.Reflection.Metadata.MetadataReader;
using VariableSlot = Microsoft.CodeAnalysis.Debugging.VariableSlot;
using System.IO;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.Metadata;

namespace Mono.Debugging.Client.ManagedSymbols.UnmanagedSymbols {
  public class SymUnmanagedMethodWrapper : IManagedSymbolMethod {

    private readonly ISymUnmanagedMethod myMethod;
    private SymUnmanagedDocumentWrapper[] myDocuments;
    private IManagedSequencePoint[] mySequencePoints;
    private IManagedLocalScope myRootScope;
    private AsyncMethodSteppingInformationData myStepInfo;
    /// <summary>
    /// Needed besides the field because null is a valid cached result, meaning the method is not
    /// async or has no step info.
    /// </summary>
    private bool myHasFetchedStepInfo;
    private StateMachineHoistedLocalScopesData myHoistedLocalScopes;
    private bool myHasFetchedHoistedLocalScopes;

    public SymUnmanagedReaderImpl Reader { get; }

    public uint Token { get; }
    public uint? KickoffMethod { get; }

    public SymUnmanagedMethodWrapper(ISymUnmanagedMethod method, SymUnmanagedReaderImpl reader) {
      myMethod = method;
      Reader = reader;
      // The token and kickoff method are read eagerly. KickoffMethod stays null when the unmanaged
      // method is not async.
      Token = (uint)myMethod.GetToken();
      var asyncMethod = myMethod.AsAsyncMethod();
      KickoffMethod = asyncMethod != null ? (uint?)asyncMethod.GetKickoffMethod() : null;
    }

    
    public IReadOnlyCollection<IManagedSymbolDocument> Documents => myDocuments ?? GetOrFetchDocuments();

    /// <summary>
    /// Copies the reader's per-token document list into an array and stores it in the field that
    /// Documents checks first.
    /// </summary>
    private SymUnmanagedDocumentWrapper[] GetOrFetchDocuments() {
      var documents = Reader.GetDocumentsForMethod(Token);
      return myDocuments = documents.ToArray();
    }

    public IManagedSequencePoint[] SequencePoints => mySequencePoints ?? (mySequencePoints = myMethod.GetSequencePoints().Select(x => (IManagedSequencePoint) CreateSequencePointWrapper(x)).ToArray());

    /// <summary>
    /// With exactly one document, every point is assigned to it without a name lookup. Otherwise,
    /// the point's document name must match a wrapper's Name, and First throws when none matches.
    /// </summary>
    private SymUnmanagedSequencePointWrapper CreateSequencePointWrapper(SymUnmanagedSequencePoint sequencePoint) {
      var documents = GetOrFetchDocuments();
      if (documents.Length != 1) {
        var documentName = sequencePoint.Document.GetName();
        var document = documents.First(x => x.Name == documentName);
        return new SymUnmanagedSequencePointWrapper(sequencePoint, document);
      }

      return new SymUnmanagedSequencePointWrapper(sequencePoint, documents.First());
    }

    public IManagedLocalScope RootScope => myRootScope ?? (myRootScope = new SymUnmanagedScopeWrapper(myMethod.GetRootScope(), this));

    public StateMachineHoistedLocalScopesData StateMachineHoistedLocalScopes {
      get {
        if (myHasFetchedHoistedLocalScopes) {
          return myHoistedLocalScopes;
        }
        // The flag is set before fetching, so the fetch runs at most once even when it yields
        // null.
        myHasFetchedHoistedLocalScopes = true;
        return myHoistedLocalScopes = Reader.Logger.Catch(GetHoistedLocalScopes);
      }
    }

    public AsyncMethodSteppingInformationData AsyncMethodSteppingInformation {
      get {
        if (myHasFetchedStepInfo) {
          return myStepInfo;
        }
        // The flag is set first, so a non-async method or a zero step-info count is not queried
        // again on later reads.
        myHasFetchedStepInfo = true;
        var asyncMethod = myMethod.AsAsyncMethod();
        if (asyncMethod == null) {
          return null;
        }
        var asyncStepInfoCount = GetAsyncStepInfoCount(asyncMethod);
        return myStepInfo = asyncStepInfoCount == 0 ? null : GetAsyncStepInfo(asyncMethod, asyncStepInfoCount);
      }
    }

    private static int GetAsyncStepInfoCount(ISymUnmanagedAsyncMethod asyncMethod) {
      var hresult = asyncMethod.GetAsyncStepInfoCount(out var count);
      InteropUtilities.ThrowExceptionForHR(hresult);

      return count;
    }

    /// <summary>
    /// The count is passed as the buffer size and written back by the call. The three arrays are
    /// parallel, one entry per yield point. Breakpoint method values are turned into metadata
    /// tokens.
    /// </summary>
    private static AsyncMethodSteppingInformationData GetAsyncStepInfo(ISymUnmanagedAsyncMethod asyncMethod, int count) {
      var yieldOffsets = new int[count];
      var breakpointOffset = new int[count];
      var breakpointMethods = new int[count];
      var hresult = asyncMethod.GetAsyncStepInfo(count, out count, yieldOffsets, breakpointOffset, breakpointMethods);
      InteropUtilities.ThrowExceptionForHR(hresult);
      var catchHandlerOffset = asyncMethod.GetCatchHandlerILOffset();

      var breakpointTokens = breakpointMethods.Select(x => new MetadataToken((uint) x));
      return new AsyncMethodSteppingInformationData(catchHandlerOffset, yieldOffsets, breakpointOffset,
                                                    breakpointTokens.ToArray());
    }
    
    /// <summary>
    /// Needs ISymUnmanagedReader5 from the owning reader. Any Type other than NONE takes the
    /// portable metadata path, and NONE takes the Windows PDB path.
    /// </summary>
    private unsafe StateMachineHoistedLocalScopesData GetHoistedLocalScopes() {
      var unmanagedReader = Reader.TryGetUnmanagedReader<ISymUnmanagedReader5>();
      if (unmanagedReader == null) {
        Reader.Logger.Error("Could not get sym unmanaged reader");
        return null;
      }

      if (Reader.Type != DebugInfoType.NONE) {
        return GetHoistedLocalScopesForPortablePdb(unmanagedReader, Token);
      }
      return GetHoistedLocalScopesForWindowsPdb(unmanagedReader, Token);
    }

    private static unsafe StateMachineHoistedLocalScopesData GetHoistedLocalScopesForPortablePdb(ISymUnmanagedReader5 unmanagedReader, uint token) {
      // A failing code throws. A nonzero code that does not throw makes the method return null.
      var hresult = unmanagedReader.GetPortableDebugMetadata(out var metadataPtr, out var size);
      InteropUtilities.ThrowExceptionForHR(hresult);
      if (hresult != 0) {
        return null;
      }

      // The metadata is read in place from the unmanaged pointer and size. Malformed or duplicated
      // data surfaces as BadImageFormatException, which the catch below turns into null.
      var reader = new MetadataReader(metadataPtr, size);
      try {
        // Need to decode CDI on an EnC delta relative method handle.
        var methodHandle = GetDeltaRelativeMethodDefinitionHandle(reader, (int) token);
        var scopes = ReadMethodCustomDebugInformation(reader, methodHandle);
        return new StateMachineHoistedLocalScopesData(scopes);
      } catch (BadImageFormatException) {
        return null;
      }
    }

    /// <summary>
    /// Returns an empty array when the method has no hoisted-scope entry, unlike the null returned
    /// on read failures.
    /// </summary>
    private static StateMachineHoistedLocalScope[] ReadMethodCustomDebugInformation(MetadataReader reader,
                                                                                    MethodDefinitionHandle methodHandle) {
      if (!TryGetCustomDebugInformation(reader, methodHandle, PortableCustomDebugInfoKinds.StateMachineHoistedLocalScopes,
                                        out var cdi)) {
        return EmptyArray<StateMachineHoistedLocalScope>.Instance;
      }

      return DecodeHoistedLocalScopes(reader.GetBlobReader(cdi.Value));
    }

    /// <summary>
    /// Each record is two Int32 values, start offset and length, stored as start and start plus
    /// length. For example, start 10 and length 5 give an end of 15. The do-while reads at least
    /// one record.
    /// </summary>
    private static StateMachineHoistedLocalScope[] DecodeHoistedLocalScopes(BlobReader reader) {
      var builder = new List<StateMachineHoistedLocalScope>();
      do {
        int startOffset = reader.ReadInt32();
        int length = reader.ReadInt32();
        builder.Add(new StateMachineHoistedLocalScope(startOffset, startOffset + length));
      } while (reader.RemainingBytes > 0);

      return builder.ToArray();
    }

    /// <summary>
    /// Scans all custom debug information attached to the handle for the given kind. A second match
    /// throws BadImageFormatException, so at most one entry per kind is accepted.
    /// </summary>
    private static bool TryGetCustomDebugInformation(MetadataReader reader, EntityHandle handle, Guid kind, out CustomDebugInformation customDebugInfo) {
      var found = false;
      customDebugInfo = default;

      var cdis = reader.GetCustomDebugInformation(handle);
      foreach (var cdiHandle in cdis) {
        var cdi = reader.GetCustomDebugInformation(cdiHandle);
        var cdiKind = reader.GetGuid(cdi.Kind);
        if (cdiKind != kind) {
          continue;
        }

        if (found) {
          throw new BadImageFormatException();
        }

        customDebugInfo = cdi;
        found = true;
      }

      return found;
    }

    private static StateMachineHoistedLocalScopesData GetHoistedLocalScopesForWindowsPdb(ISymUnmanagedReader3 unmanagedReader, uint token) {
      var cdiBytes = unmanagedReader.GetCustomDebugInfo((int) token, 1);
      // Null or empty bytes mean no custom debug info for this token, so null is returned.
      if (cdiBytes.IsNullOrEmpty()) {
        return null;
      }

      using (var stream = new MemoryStream(cdiBytes)) {
        StreamBinaryReader binaryReader = new StreamBinaryReader(stream);
        var dataReader = new PdbDefinition.WindowsPdbCustomDebugDataReader();
        // The reader may return null, in which case null propagates.
        var data = dataReader.ReadForMethod(binaryReader);
        return data?.StateMachineHoistedLocalScopes;
      }
    }
    private static MethodDefinitionHandle GetDeltaRelativeMethodDefinitionHandle(MetadataReader reader, int methodToken) {
      var editAndContinueHandle = (MethodDefinitionHandle)MetadataTokens.EntityHandle(methodToken);

      // EnC map table doesn't have methodToken handles if no edits were made to the module (only CDI is present in the module).
      if (reader.GetTableRowCount(TableIndex.EncMap) == 0) {
        return editAndContinueHandle;
      }

      // Map the methodToken token to an EnC delta-relative token.
      var debugInfoHandle = editAndContinueHandle.ToDebugInformationHandle();
      // Ordinals count only MethodDebugInformation entries in map order, starting at 1. For
      // example, a match on the third such entry yields method definition row 3.
      int ordinal = 1;
      foreach (var entryHandle in reader.GetEditAndContinueMapEntries()) {
        if (entryHandle.Kind != HandleKind.MethodDebugInformation) {
          continue;
        }

        if (entryHandle == debugInfoHandle) {
          return MetadataTokens.MethodDefinitionHandle(ordinal);
        }

        ordinal++;
      }

      // Reached when the map has entries but none matches the method, which is treated as
      // malformed metadata.
      throw new BadImageFormatException();
    }
  }
}
