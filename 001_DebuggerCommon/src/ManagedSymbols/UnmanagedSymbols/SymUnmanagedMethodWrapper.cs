/*
 * Presents one method from an unmanaged symbol reader as a managed symbol method. Token and
 * kickoff method are read when the wrapper is built; documents, sequence points, root scope, async
 * stepping data and hoisted local scopes are fetched on first access and kept. Documents come
 * through the owning reader's per-token cache. Hoisted scopes are read either from portable debug
 * metadata through System.Reflection.Metadata or from Windows PDB custom debug info, chosen by the
 * reader's debug info type, and format errors met while reading the method's portable entry end in
 * a null result.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Debug.Pdb.PdbDefinition;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Metadata.Utils;
using JetBrains.Metadata.Utils.PE.Directories;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.CodeAnalysis.Debugging;
using Microsoft.DiaSymReader;

namespace Debugger.Common.ManagedSymbols.UnmangedSymbols
{
  public class SymUnmanagedMethodWrapper : IManagedSymbolMethod
  {
    private static readonly ILogger ourLogger = Logger.GetLogger<SymUnmanagedMethodWrapper>();

    private readonly ISymUnmanagedMethod myMethod;
    private IManagedSymbolDocument[] myDocuments;
    private IManagedSequencePoint[] mySequencePoints;
    private IManagedLocalScope myRootScope;
    private AsyncMethodSteppingInformationData myStepInfo;
    /// <summary>
    /// Set before the fetch, so a null result or a failed fetch is not retried on later reads.
    /// </summary>
    private bool myHasFetchedStepInfo;
    private StateMachineHoistedLocalScopesData myHoistedLocalScopes;
    /// <summary>
    /// Same role for the hoisted scopes: a null from a failed or absent lookup is kept like any
    /// other result.
    /// </summary>
    private bool myHasFetchedHoistedLocalScopes;

    public SymUnmanagedReaderImpl Reader { get; }

    public uint Token { get; }

    public uint? KickoffMethod { get; }

    public SymUnmanagedMethodWrapper(ISymUnmanagedMethod method, SymUnmanagedReaderImpl reader)
    {
      myMethod = method;
      Reader = reader;
      Token = (uint)myMethod.GetToken();
      // Null when the reader offers no async view of this method.
      KickoffMethod = (uint?)myMethod.AsAsyncMethod()?.GetKickoffMethod();
    }

    /// <summary>
    /// The reader also caches the array per token, so another wrapper for the same token reuses it.
    /// </summary>
    public IReadOnlyList<IManagedSymbolDocument> Documents => myDocuments ?? GetOrFetchDocuments();

    private IManagedSymbolDocument[] GetOrFetchDocuments() => myDocuments = Reader.GetDocumentsForMethod(Token).ToArray();

    public IReadOnlyList<IManagedSequencePoint> SequencePoints =>
      mySequencePoints ?? (mySequencePoints = myMethod.GetSequencePoints().Select<SymUnmanagedSequencePoint, IManagedSequencePoint>(x => CreateSequencePointWrapper(x)).ToArray());

    private SymUnmanagedSequencePointWrapper CreateSequencePointWrapper(SymUnmanagedSequencePoint sequencePoint) =>
      new SymUnmanagedSequencePointWrapper(sequencePoint, Reader);

    public IManagedLocalScope RootScope => 
      myRootScope ?? (myRootScope = new SymUnmanagedScopeWrapper(myMethod.GetRootScope(), this));

    public StateMachineHoistedLocalScopesData StateMachineHoistedLocalScopes
    {
      get
      {
        if (myHasFetchedHoistedLocalScopes)
          return myHoistedLocalScopes;

        myHasFetchedHoistedLocalScopes = true;

        return myHoistedLocalScopes = ourLogger.Catch(GetHoistedLocalScopes);
      }
    }

    public AsyncMethodSteppingInformationData AsyncMethodSteppingInformation
    {
      get
      {
        if (myHasFetchedStepInfo)
          return myStepInfo;

        myHasFetchedStepInfo = true;

        var asyncMethod = myMethod.AsAsyncMethod();
        if (asyncMethod is null)
          return null;

        // A zero count is treated as no stepping data, so callers get null rather than empty
        // arrays.
        var count = GetAsyncStepInfoCount(asyncMethod);
        return myStepInfo = count == 0 ? null : GetAsyncStepInfo(asyncMethod, count);
      }
    }

    private static int GetAsyncStepInfoCount(ISymUnmanagedAsyncMethod asyncMethod)
    {
      // The call returns the HRESULT, which is thrown as an exception on failure; the count itself
      // arrives through the out argument held in hresult.
      int hresult;
      var result = asyncMethod.GetAsyncStepInfoCount(out hresult);
      Marshal.ThrowExceptionForHR(result);
      return hresult;
    }

    private static AsyncMethodSteppingInformationData GetAsyncStepInfo(
      ISymUnmanagedAsyncMethod asyncMethod, int count)
    {
      // Parallel arrays sized from the earlier count: entry i of each belongs to the same yield
      // point.
      var yieldOffsets = new int[count];
      var resumeOffsets = new int[count];
      var breakpointMethods = new int[count];
      var hr = asyncMethod.GetAsyncStepInfo(count, out count, yieldOffsets, resumeOffsets, breakpointMethods);
      Marshal.ThrowExceptionForHR(hr);
      var catchHandlerOffset = asyncMethod.GetCatchHandlerILOffset();
      var rows = breakpointMethods.Select(x => new MetadataToken((uint)x));
      return new AsyncMethodSteppingInformationData(catchHandlerOffset, yieldOffsets, resumeOffsets, rows.ToArray());
    }

    private StateMachineHoistedLocalScopesData GetHoistedLocalScopes()
    {
      // Both the portable and the Windows path need the ISymUnmanagedReader5 view; without it no
      // scopes can be read.
      var unmanagedReader = Reader.TryGetUnmanagedReader<ISymUnmanagedReader5>();
      if (unmanagedReader == null)
      {
        ourLogger.Error("Could not get sym unmanaged reader");
        return null;
      }

      // Any type other than NONE takes the portable path; NONE is treated as a Windows PDB.
      return Reader.Type != DebugInfoType.NONE 
        ? GetHoistedLocalScopesForPortablePdb(unmanagedReader, Token)
        : GetHoistedLocalScopesForWindowsPdb(unmanagedReader, Token);
    }

    private static unsafe StateMachineHoistedLocalScopesData GetHoistedLocalScopesForPortablePdb(
      ISymUnmanagedReader5 unmanagedReader, uint token)
    {
      var hr = unmanagedReader.GetPortableDebugMetadata(out var bytes, out var length);
      // ThrowExceptionForHR throws only for failure codes, so a success code other than zero, such
      // as S_FALSE, reaches this check and yields null.
      Marshal.ThrowExceptionForHR(hr);
      if (hr != 0)
        return null;

      var pdbReader = new MetadataReader(bytes, length);
      
      try
      {
        // A missing EnC mapping, a duplicate entry or a short blob raises BadImageFormatException,
        // which the catch below turns into null.
        var handle = GetDeltaRelativeMethodDefinitionHandle(pdbReader, (int) token);
        var localScopes = ReadMethodCustomDebugInformation(pdbReader, handle);
        return new StateMachineHoistedLocalScopesData(localScopes);
      }
      catch (BadImageFormatException)
      {
        return null;
      }
    }

    private static StateMachineHoistedLocalScope[] ReadMethodCustomDebugInformation(MetadataReader reader,
      MethodDefinitionHandle methodHandle)
    {
      // No entry of this kind gives an empty array, so the result is data with zero scopes rather
      // than null.
      if (!TryGetCustomDebugInformation(reader, methodHandle, PortableCustomDebugInfoKinds.StateMachineHoistedLocalScopes, out var customDebugInfo))
        return EmptyArray<StateMachineHoistedLocalScope>.Instance;

      return DecodeHoistedLocalScopes(reader.GetBlobReader(customDebugInfo.Value));
    }

    /// <summary>
    /// Each scope is two 32-bit values, start offset then length; e.g. a 16-byte blob gives two scopes.
    /// Since the loop body runs before the check, an empty blob fails on the first read.
    /// </summary>
    private static StateMachineHoistedLocalScope[] DecodeHoistedLocalScopes(BlobReader reader)
    {
      var result = new List<StateMachineHoistedLocalScope>();
      
      do
      {
        var startOffset = reader.ReadInt32();
        var length = reader.ReadInt32();
        // The scope end is start plus length: start 10 and length 6 give the range 10 to 16.
        result.Add(new StateMachineHoistedLocalScope(startOffset, startOffset + length));
      }
      while (reader.RemainingBytes > 0);
      
      return result.ToArray();
    }

    private static bool TryGetCustomDebugInformation(MetadataReader reader, EntityHandle handle, Guid kind,
      out CustomDebugInformation customDebugInfo)
    {
      var result = false;
      customDebugInfo = default(CustomDebugInformation);
      
      foreach (var infoHandle in reader.GetCustomDebugInformation(handle))
      {
        var info = reader.GetCustomDebugInformation(infoHandle);
        var currentKind = reader.GetGuid(info.Kind);

        if (currentKind != kind)
          continue;

        // A second matching entry makes the data ambiguous and is reported as a bad image.
        if (result)
          throw new BadImageFormatException();

        customDebugInfo = info;
        result = true;
      }

      return result;
    }

    private static MethodDefinitionHandle GetDeltaRelativeMethodDefinitionHandle(MetadataReader reader,
      int methodToken)
    {
      var methodHandle = (MethodDefinitionHandle)MetadataTokens.EntityHandle(methodToken);

      // We ignore EnC tables if they aren't present.
      if (reader.GetTableRowCount(TableIndex.EncMap) == 0)
        return methodHandle;
      
      var methodDebugInfoHandle = methodHandle.ToDebugInformationHandle();
      // Row ids count only MethodDebugInformation entries, in EncMap order: if those entries are
      // rows 5, 9 and 12 and the method's is row 9, the handle returned is row 2.
      var currentMethodRowId = 1;
      foreach (var mapEntry in reader.GetEditAndContinueMapEntries())
      {
        if (mapEntry.Kind != HandleKind.MethodDebugInformation)
          continue;

        if (mapEntry == methodDebugInfoHandle)
          return MetadataTokens.MethodDefinitionHandle(currentMethodRowId);

        currentMethodRowId++;
      }

      // A method absent from the map is reported as a bad image, which the portable path turns
      // into null.
      throw new BadImageFormatException();
    }

    private static StateMachineHoistedLocalScopesData GetHoistedLocalScopesForWindowsPdb(
      ISymUnmanagedReader3 unmanagedReader, uint token)
    {
      var dataBytes = unmanagedReader.GetCustomDebugInfo((int)token, 1);
      // No custom debug info for the method means no scopes, reported as null rather than empty
      // data.
      if (dataBytes.IsNullOrEmpty())
        return null;

      using (var memoryStream = new MemoryStream(dataBytes))
      {
        IBinaryReader reader = new StreamBinaryReader(memoryStream);

        var windowsPdbReader = new WindowsPdbCustomDebugDataReader();
        var data = windowsPdbReader.ReadForMethod(reader);
        return data?.StateMachineHoistedLocalScopes;
      }
    }
  }
}
