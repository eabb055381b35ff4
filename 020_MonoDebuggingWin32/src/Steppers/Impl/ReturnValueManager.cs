/*
 * Captures the values returned by calls the debuggee makes during a step, and shows them as extra
 * locals named "<call> returned". Before a step-over or step-out, the call instructions in the
 * stepped IL range are decoded. Each call gets a native breakpoint at the offsets where its return
 * value is live. When one of those breakpoints hits, the value is read from the frame, named from
 * the source expression where possible, stored, and the process is resumed. ClearReturnValueInfo
 * deactivates the breakpoints, disposes held handles and re-arms the first-step flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Interop.WinApi;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.ManagedSymbols;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.Utils;
using static JetBrains.UI.Interop.HResultsEx;
using static JetBrains.Util.Interop.Com;

namespace Mono.Debugging.Win32.Steppers.Impl
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class ReturnValueManager : IStepperListener, IStepperRangeListener, IEarlyBreakpointHandler, IAdditionalValuesProvider<CorEvaluationContext, ICorDebugType?, ICorValue>
  {
    /// <summary>
    /// False whenever the session or its options are null, so every entry point below becomes a
    /// no-op.
    /// </summary>
    public bool IsEnabled => mySession?.Options?.ShowReturnValues is true;
    
    private readonly IExpressionRangeProvider myExpressionRangeProvider;
    private readonly CorDebuggerSession mySession;
    /// <summary>
    /// Breakpoints created by SetReturnValueBreakpoints, matched by reference in
    /// TryHandleBreakpoint and deactivated in ClearReturnValueInfo.
    /// </summary>
    private readonly List<ReturnValueBreakpoint> returnValueBreakpoints = new List<ReturnValueBreakpoint>();
    
    /// <summary>
    /// Pairs of display name and value, in the order the breakpoints were hit; non-null values are
    /// held through session handles until ClearReturnValueInfo disposes them.
    /// </summary>
    private readonly List<Tuple<string, ICorDebugValue>> collectedReturnValues = new List<Tuple<string, ICorDebugValue>>();
    /// <summary>
    /// Caches the call-site list for the last source range, so repeated hits in the same statement
    /// do not query the provider again.
    /// </summary>
    private readonly ReturnValueCacheEntry myLastExpressionList= new ReturnValueCacheEntry();
    private readonly ILogger myLogger;

    /// <summary>
    /// Only the first step-over after a clear places breakpoints; SetReturnValueBreakpointsOver
    /// resets this and ClearReturnValueInfo sets it again.
    /// </summary>
    private bool myFirstStep = true;

    public ReturnValueManager(IExpressionRangeProvider expressionRangeProvider, CorDebuggerSession session, ILogger logger)
    {
      myExpressionRangeProvider = expressionRangeProvider;
      mySession = session;
      myLogger = logger;
    }

    public AdditionalLocal<ICorValue>[] GetAdditionalLocals(CorEvaluationContext ctx)
    {
      if (!IsEnabled) return EmptyArray<AdditionalLocal<ICorValue>>.Instance;
      // Each value is wrapped in a lazy loader over the stored ICorDebugValue, so it is fetched
      // only when the local is displayed.
      return collectedReturnValues.Select(tuple => new AdditionalLocal<ICorValue>(tuple.Item1 + " returned", CorValue.Create(new CorValue.ValueLoader(() => tuple.Item2)), (ObjectValueFlags) 0x880000)).ToArray();
    }

    public void BeforeStepOut(StepContext ctx)
    {
      if (!IsEnabled) return;
      
      if (ctx.Frame != null)
        SetReturnValueBreakpointsOut(ctx.Frame);
    }
    
    public void BeforeStepRange(StepContext ctx, bool isInto, COR_DEBUG_STEP_RANGE range)
    {
      if (!IsEnabled) return;
      
      ICorDebugFrame activeframe = ctx.Frame;
      if (activeframe == null)
        return;
      if (!isInto)
      {
        // Step-into ranges get no return-value breakpoints, and repeated step-overs before a clear
        // reuse the breakpoints already set.
        if (myFirstStep)
          SetReturnValueBreakpointsOver(activeframe, range);
      }
    }
    
    bool IEarlyBreakpointHandler.TryHandleBreakpoint(ICorDebugThread thread, ICorDebugBreakpoint breakpoint)
    {
      if (!IsEnabled) return false; 
      
      foreach (ReturnValueBreakpoint valueBreakpoint in returnValueBreakpoints)
      {
        try
        {
          // Breakpoints are compared by COM object identity, so only hits on breakpoints this
          // manager created are consumed here.
          if (!ReferenceEquals(valueBreakpoint.Breakpoint, breakpoint))
          {
            continue;
          }
          ICorDebugFrame activeFrame = thread.GetActiveFrame();
          if (activeFrame == null)
          {
            // Without an active frame the value cannot be read, so the hit is not consumed and
            // false is returned.
            break;
          }
          
          var callerFunction = valueBreakpoint.Breakpoint.GetFunction();
          var callerModule = callerFunction.GetModule();
          var reader = mySession.GetReaderForModule(callerModule);
          var metadataAssembly = mySession.GetMetadataForModule(callerModule);
          var (functionNameFromCil, shortName) = valueBreakpoint.GetFunctionAndShortName(metadataAssembly);
          // Starts from the name derived from metadata; the call below replaces it with the source
          // expression text only when every check passes, so its result is ignored.
          var functionName = functionNameFromCil;
          TryUpdateExpressionListAndFunctionName(callerFunction, reader, valueBreakpoint, shortName, ref functionName);
          
          try
          {
            UpdateReturnValues(activeFrame, valueBreakpoint, functionName);
          }
          catch (Exception e)
          {
            myLogger.Warn(e,"Get return value failed");
          }

          // A return-value breakpoint is never a user stop: threads are resumed and true tells the
          // caller the event is handled.
          thread.GetProcess().ContinueAllThreads(null);
          return true;
        }
        catch (Exception e)
        {
          // A failure on one breakpoint is logged and the loop moves on, so the method can still
          // return false.
          myLogger.Error(e, "Failed to update return values");
        }
      }

      return false;
    }

    private void UpdateReturnValues(ICorDebugFrame frame, ReturnValueBreakpoint retValBreakpoint, string functionName)
    {
      var ilFrame3 = frame.QueryInteface<ICorDebugILFrame3>();
      AssertSucceeded(ilFrame3.GetReturnValueForILOffset(retValBreakpoint.IlOffset, out ICorDebugValue returnValue),
        "ilFrame3.GetReturnValueForILOffset(retValBreakpoint.IlOffset, out var returnValue)");
      
      // Reference types have handle, which prevents GC, so it should be disposed after use.
      // Reference types can be null.
      // Value types is just wrappers over value.
      if (returnValue is ICorDebugReferenceValue referenceValue && referenceValue.IsNull())
      {
        // A null reference has no object to pin, so it is stored as is and no handle is created.
        collectedReturnValues.Add(Tuple.Create(functionName, returnValue));
        return;
      }
      
      // Non-null values are replaced by a session handle, so they stay valid after the process
      // continues; ClearReturnValueInfo disposes these.
      if (mySession.GetHandle(returnValue) is {} handle)
        returnValue = handle.QueryInteface<ICorDebugValue>();
      collectedReturnValues.Add(Tuple.Create(functionName, returnValue));
    }

    private bool TryUpdateExpressionListAndFunctionName(ICorDebugFunction callerFunction, IManagedSymbolReader? reader, ReturnValueBreakpoint retValBreakpoint, string? shortName,
      ref string functionName)
    {
      if (reader == null)
      {
        return false;
      }
      var token = callerFunction.GetToken();
      var methodInfo = reader.GetMethod(token);
      // Takes the last sequence point whose offset is at or before the call's IL offset, i.e. the
      // statement containing the call.
      var sequencePoint = methodInfo?.SequencePoints.LastOrDefault(x => x.Offset <= retValBreakpoint.IlOffset);
      if (sequencePoint == null || sequencePoint.IsHidden)
        return false;
      // The symbol document path is accepted only if it maps to an existing file on this OS.
      var realPath = mySession.FilePathTranslator.TranslateSymbolPath(sequencePoint.Document.URL, path => !path.IsEmpty && path.IsValidOnCurrentOS && mySession.FileExistenceCache.Exists(path) == FileSystemPath.Existence.File);
      if (realPath.IsNullOrEmpty())
        return false;
      var checksum = sequencePoint.Document.Checksum;
      // A missing or mismatched checksum means the source on disk may not match the binary, so the
      // metadata name is kept.
      if (checksum == null || !mySession.HashChecker.CheckHash(realPath.FullPath, checksum))
        return false;
      UpdateExpressionList(realPath, sequencePoint);
      return TryUpdateFunctionName(retValBreakpoint, shortName, ref functionName);
    }

    private bool TryUpdateFunctionName(ReturnValueBreakpoint retValBreakpoint, string? shortName, ref string functionName)
    {
      var expressionList = myLastExpressionList.ExpressionList;
      // CallIndex is -1 when no index was found, and the source list may hold fewer calls than the
      // IL, so both bounds are checked.
      if (expressionList == null || retValBreakpoint.CallIndex < 0 || retValBreakpoint.CallIndex >= expressionList.Count)
        return false;
      var callSite = expressionList[retValBreakpoint.CallIndex];
      // The call site must also name the same method as the metadata, which guards against the
      // source and IL call order diverging.
      if (callSite.MetadataName != shortName)
        return false;
      functionName = callSite.ExpressionText;
      return true;
    }
    
    private void UpdateExpressionList(FileSystemPath realPath, IManagedSequencePoint sequencePoint)
    {
      myLastExpressionList.Update(realPath, sequencePoint.StartLine, sequencePoint.StartColumn, sequencePoint.EndLineOrStartLineIfInvalid(), sequencePoint.EndColumnOrMaxValue(), myExpressionRangeProvider);
    }

    private void SetReturnValueBreakpointsOver(ICorDebugFrame activeframe, COR_DEBUG_STEP_RANGE range)
    {
      // Cleared before the try, so even a failed attempt is not retried until
      // ClearReturnValueInfo.
      myFirstStep = false;
      try
      {
        var function = activeframe.GetFunction();
        var ilCode = function.GetILCode();
        var nativeCode = function.GetNativeCode();
        var nativeCode3 = nativeCode.QueryInteface<ICorDebugCode3>();
        // An end of uint.MaxValue marks the last sequence point's range (see
        // SequencePointsStepper), so stepping over it can leave the method and is treated as a
        // step out.
        if (range.endOffset == uint.MaxValue)
        {
          SetReturnValueBreakpointsOut(activeframe);
          return;
        }
        
        SetReturnValueBreakpoints(range.startOffset, range.endOffset, ilCode, nativeCode3);
      }
      catch (Exception e)
      {
        myLogger.Warn(e,"Failed to set return value breakpoints (over)");
      }
    }

    private unsafe void SetReturnValueBreakpointsOut(ICorDebugFrame currentFrame)
    {
      try
      {
        // After a step out, execution resumes in the caller, so the breakpoints go on the caller's
        // pending call at its current IP.
        var callerFrame = currentFrame.GetCaller();
        var ilFrame = callerFrame.QueryInteface<ICorDebugILFrame>();
        uint ip;
        CorDebugMappingResult mappingResult;
        AssertSucceeded(ilFrame.GetIP(&ip, &mappingResult), "Could not get ip from IL frame");
        var function = callerFrame.GetFunction();
        var ilCode = function.GetILCode();
        var nativeCode = function.GetNativeCode();
        var nativeCode3 = nativeCode.QueryInteface<ICorDebugCode3>();
        
        // Get map from IL offset to index of function during CIL-stepping.
        var reader = mySession.GetReaderForModule(function.GetModule());
        var methodInfo = reader.GetMethod(function.GetToken());
        int callIndex = -1;
        if (methodInfo != null)
        {
          IManagedSequencePoint? previousSeqPoint = null;
          foreach (var seqPoint in methodInfo.SequencePoints)
          {
            // Stops at the first sequence point past the IP, which assumes the points are ordered
            // by offset.
            if (seqPoint.Offset > ip) break;
            previousSeqPoint = seqPoint;
          }
          if (previousSeqPoint != null)
          {
            // Counts calls from the statement start up to the IP. Example: a statement at offset
            // 10 with calls at 12 and 20 and IP 20 gives index 1.
            callIndex = GetCallIndex((uint)previousSeqPoint.Offset, uint.MaxValue, ip, ilCode);
          }
        }

        // onlyFirst limits breakpoints to the first call at or after the IP, the one being
        // returned from, and the precomputed index replaces the running count.
        SetReturnValueBreakpoints(ip, uint.MaxValue, ilCode, nativeCode3, true, false, callIndex);
      }
      catch (Exception e)
      {
        myLogger.Warn(e, "Failed to set return value breakpoints (out)");
      }
    }
    
    internal void ClearReturnValueInfo()
    {
      foreach (var valueBreakpoint in returnValueBreakpoints)
      {
        valueBreakpoint.Breakpoint.Activate(false);
      }
      returnValueBreakpoints.Clear();

      foreach (var collectedReturnValue in collectedReturnValues)
      {
        try
        {
          if (collectedReturnValue.Item2 is ICorDebugHandleValue handleValue)
            AssertSucceeded(handleValue.Dispose(), "(collectedReturnValue.Item2 as ICorDebugHandleValue)?.Dispose()");
        }
        catch (COMException)
        {
          // ignored
        }
      }
      collectedReturnValues.Clear();
      myFirstStep = true;
    }

    private unsafe void SetReturnValueBreakpoints(uint start, uint end, ICorDebugCode ilCode, ICorDebugCode3 nativeCode3, bool onlyFirst = false, bool usePsi = true, int predefinedCallIndex = -1)
    {
      int callIndex = 0;
      // For an end of uint.MaxValue this is huge, so the loop is bounded by the code length
      // instead.
      var range = end - start;
      // Returned bytes are treated as starting at start, so stream positions are offsets relative
      // to start.
      var code = ilCode.GetEntireCode(start);
      var br = new BinaryReader(new MemoryStream(code));
      while (br.BaseStream.Position < Math.Min((long) range, code.Length))
      {
        var instructionStart = br.BaseStream.Position;
        var decodeInstruction = ILMethodBody.DecodeInstruction(null, br);
        if (decodeInstruction.Code.Value == OpcodeValue.Call || decodeInstruction.Code.Value == OpcodeValue.Calli || decodeInstruction.Code.Value == OpcodeValue.Callvirt)
        {
          // The native offsets of the live return value for this call are written into an 8-slot
          // buffer; only the count reported is used.
          var okRet = new int[8];
          var ilOffset = (uint) instructionStart + start;
          uint retvalNumOffset;
          int hr;
          fixed (int* okRetPtr = okRet)
          {
            hr = nativeCode3.GetReturnValueLiveOffset(ilOffset, 8, &retvalNumOffset, okRetPtr);
          }
          // Calls the runtime cannot report live offsets for are skipped, and decoding goes on
          // with the next instruction.
          if (HResultHelpers.FAILED(hr))
            continue;

          for (int i = 0; i < (int) retvalNumOffset; i++)
          {
            ((ICorDebugCode) nativeCode3).CreateBreakpoint((uint) okRet[i], out var corDebugFunctionBreakpoint);
            corDebugFunctionBreakpoint.Activate(true);
            uint metadataCallToken = 0;
            // A calli operand is a signature, not a method token, so its call token stays 0.
            if (decodeInstruction.Code.Value == OpcodeValue.Call || decodeInstruction.Code.Value == OpcodeValue.Callvirt)
              metadataCallToken = ((MetadataToken) decodeInstruction.Operand).Value;
            returnValueBreakpoints.Add(new ReturnValueBreakpoint(corDebugFunctionBreakpoint, ilOffset, metadataCallToken, usePsi ? callIndex : predefinedCallIndex));
            callIndex++;
          }
          if (onlyFirst)
            return;
        }
      }
    }
    
    
    /// <summary>
    /// Returns the zero-based position of the first call instruction at or after callOffset,
    /// counting from start, or -1 if none is reached before end or the code ends.
    /// </summary>
    private int GetCallIndex(uint start, uint end, uint callOffset, ICorDebugCode ilCode)
    {
      int callIndex = 0;
      var range = end - start;
      var code = ilCode.GetEntireCode(start);
      var br = new BinaryReader(new MemoryStream(code));
      while (br.BaseStream.Position < Math.Min((long) range, code.Length))
      {
        // Unlike SetReturnValueBreakpoints, this position is absolute, so it compares directly
        // with callOffset.
        var instructionStart = start + br.BaseStream.Position;
        var decodeInstruction = ILMethodBody.DecodeInstruction(null, br);
        if (decodeInstruction.Code.Value == OpcodeValue.Call || decodeInstruction.Code.Value == OpcodeValue.Calli || decodeInstruction.Code.Value == OpcodeValue.Callvirt)
        {
          if (instructionStart >= callOffset)
            return callIndex;
          callIndex++;
        }
      }
      return -1;
    }

    private class ReturnValueCacheEntry
    {
      public FileSystemPath FilePath;
      public int StartLine;
      public int StartCol;
      public int EndLine;
      public int EndCol;
      public List<ExpressionCallSite>? ExpressionList;

      public ReturnValueCacheEntry()
      {
        FilePath = FileSystemPath.Empty;
      }
      
      public void Update(FileSystemPath filePath, int startLine, int startCol, int endLine, int endCol, IExpressionRangeProvider provider)
      {
        // The provider is queried only when the range changes; on first use FilePath is empty, so
        // the first real range always queries.
        if (FilePath.Equals(filePath) && StartLine == startLine && StartCol == startCol && EndLine == endLine && EndCol == endCol)
          return;
          
        FilePath = filePath;
        StartLine = startLine;
        StartCol = startCol;
        EndLine = endLine;
        EndCol = endCol;
          
        ExpressionList = provider.GetExpressionListForRange(FilePath, StartLine, StartCol, EndLine, EndCol);
      }
    }
  }
}
