/*
 * Captures the values returned by calls made during a step, so they can be shown as extra
 * read-only locals. Before a step over or out, it decodes the IL of the relevant range, finds each
 * call, callvirt or newobj, and asks the runtime for the native offsets where that call's return
 * value is live. It sets breakpoints at those offsets. When one of them is hit, the early
 * breakpoint handler reads the return value from the IL frame and stores it with a task that
 * resolves a display name. It then lets the process continue. GetAdditionalLocals later turns the
 * stored values into locals, and ClearReturnValueInfo removes the breakpoints and values; all work
 * is skipped unless the ShowReturnValues option is on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Diagnostics;
using JetBrains.Interop.WinApi;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;
using JetBrains.Threading;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.Diagnostics.Runtime;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.Steppers;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.Steppers.Impl
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class ReturnValueManager : IStepListener<ICorDebugThread, CorStepContext>,
                                    IEarlyBreakpointHandler,
                                    IAdditionalValuesProvider<CorEvaluationContext, ICorDebugType, ICorValue>
  {
    /// <summary>
    /// Milliseconds that GetAdditionalLocals waits for each value's name task; a value whose name
    /// is not ready in time is left out of the result and a warning is logged.
    /// </summary>
    private const int HostRequestTimeOut = 10000;
    private readonly Debugger.Common.IExpressionRangeProvider myExpressionRangeProvider;
    private readonly CorDebuggerSession mySession;
    private readonly ILogger myLogger;
    /// <summary>
    /// Null-safe: a missing session or options object counts as disabled.
    /// </summary>
    public bool IsEnabled => mySession?.Options?.ShowReturnValues == true;

    /// <summary>
    /// Filled by SetReturnValueBreakpoints and matched by reference in TryHandleBreakpoint.
    /// ClearReturnValueInfo deactivates every entry before emptying the list.
    /// </summary>
    private readonly List<ReturnValueBreakpoint> myReturnValueBreakpoints = new List<ReturnValueBreakpoint>();
    /// <summary>
    /// Values in the order their breakpoints were hit; each holder is disposed by
    /// ClearReturnValueInfo.
    /// </summary>
    private readonly List<ReturnValueAsyncHolder> myCollectedReturnValues = new List<ReturnValueAsyncHolder>();
    /// <summary>
    /// Single-slot cache of the expression call sites for the most recently requested source range;
    /// it is shared by all name-resolution tasks.
    /// </summary>
    private readonly ReturnValueCacheEntry myLastExpressionList = new ReturnValueCacheEntry();
    /// <summary>
    /// Lets BeforeStepOver set breakpoints only once between clears. SetReturnValueBreakpointsOver
    /// sets it to false and ClearReturnValueInfo sets it back to true, so repeated step-overs do
    /// not stack duplicate breakpoints.
    /// </summary>
    private bool myFirstStep = true;

    public ReturnValueManager(Debugger.Common.IExpressionRangeProvider expressionRangeProvider,
                              CorDebuggerSession session, ILogger logger)
    {
      myExpressionRangeProvider = expressionRangeProvider;
      mySession = session;
      myLogger = logger;
    }
    
    /// <summary>
    /// Pairs a captured return value with the still-running task that produces its display name.
    /// </summary>
    private class ReturnValueAsyncHolder : IDisposable
    {
      public ICorDebugValue Value { get; }

      private readonly ILogger myLogger;
      private readonly Task<string> myFunctionNameTask;

      public ReturnValueAsyncHolder(Task<string> functionNameTask, ICorDebugValue value, ILogger logger)
      {
        myLogger = logger;
        myFunctionNameTask = functionNameTask;
        Value = value;
      }

      /// <summary>
      /// Returns null when the task does not finish within the given milliseconds, or when it fails
      /// (the failure is logged); cancellation exceptions are not caught and reach the caller.
      /// </summary>
      public string TryGetFunctionName(int ms, CancellationToken token)
      {
        try
        {
          return myFunctionNameTask.Wait(ms, token)
            ? myFunctionNameTask.Result
            : null;
        }
        catch (Exception e) when (!e.IsOperationCanceled())
        {
          myLogger.Error(e, "Failed to get function name");
          return null;
        }
      }

      public void Dispose()
      {
        try
        {
          // Only handle values are released; other values, such as the null references that
          // UpdateReturnValues stores unchanged, are left alone. COM failures are swallowed so
          // that clearing continues past a handle that can no longer be disposed.
          if (!(Value.QI<ICorDebugHandleValue>() is { } handle)) return;
          handle.Dispose().AssertSucceeded("(Value as ICorDebugHandleValue)?.Dispose()");
        }
        catch (System.Runtime.InteropServices.COMException)
        {
        }
      }
    }

    /// <summary>
    /// Holds one key, which is a source range, together with either a finished list or an in-flight
    /// task for it. myTimestamp is a generation counter: Invalidate bumps it, and any request
    /// started under an older generation returns null instead of storing its result. All fields are
    /// guarded by locking on the instance.
    /// </summary>
    private class ReturnValueCacheEntry
    {
      private long myTimestamp;
      private Entry myKey = Entry.Empty;
      private IReadOnlyList<Debugger.Common.ExpressionCallSite> myExpressionList;
      private Task<IReadOnlyList<Debugger.Common.ExpressionCallSite>> myTask;

      internal struct Entry : IEquatable<Entry>
      {
        public static readonly Entry Empty = new Entry(string.Empty, 0, 0, 0, 0);
        
        public readonly FileSystemPath FilePath;
        public readonly int StartLine;
        public readonly int StartCol;
        public readonly int EndLine;
        public readonly int EndCol;
        
        public Entry(string filePath,
                     int startLine,
                     int startCol,
                     int endLine,
                     int endCol)
        {
          // Equality compares these parsed paths with object.Equals, so two null paths count as
          // equal.
          FilePath = FileSystemPath.TryParse(filePath);
          StartLine = startLine;
          StartCol = startCol;
          EndLine = endLine;
          EndCol = endCol;
        }

        public bool Equals(Entry other)
        {
          return Equals(FilePath, other.FilePath) && StartLine == other.StartLine && StartCol == other.StartCol &&
                 EndLine == other.EndLine && EndCol == other.EndCol;
        }

        public override bool Equals(object obj)
        {
          return obj is Entry other && Equals(other);
        }

        public override int GetHashCode()
        {
          unchecked
          {
            // Combines the same five fields that Equals compares, so equal keys hash equally.
            int hashCode = FilePath != null ? FilePath.GetHashCode() : 0;
            hashCode = (hashCode * 397) ^ StartLine;
            hashCode = (hashCode * 397) ^ StartCol;
            hashCode = (hashCode * 397) ^ EndLine;
            hashCode = (hashCode * 397) ^ EndCol;
            return hashCode;
          }
        }
      }

      /// <summary>
      /// Besides dropping the key, list and pending task, the increment makes every
      /// GetOrUpdateAsync call already running return null instead of writing a stale list.
      /// </summary>
      public void Invalidate()
      {
        lock (this)
        {
          myKey = Entry.Empty;
          myExpressionList = null;
          myTask = null;
          myTimestamp++;
        }
      }


      /// <summary>
      /// Synchronous lookup: returns a list only when it is already complete for exactly this
      /// range; a pending task is not awaited.
      /// </summary>
      public IReadOnlyList<Debugger.Common.ExpressionCallSite> TryGetExpressionList(string filePath,
                                                                                    int startLine,
                                                                                    int startCol,
                                                                                    int endLine,
                                                                                    int endCol)
      {
        var otherKey = new Entry(filePath, startLine, startCol, endLine, endCol);
        return TryGetExpressionList(otherKey);
      }

      private IReadOnlyList<Debugger.Common.ExpressionCallSite> TryGetExpressionList(Entry otherKey)
      {
        lock (this)
        {
          return myKey.Equals(otherKey) ? myExpressionList : null;
        }
      }

      /// <summary>
      /// Returns the finished list, or awaits the pending task for the same key. The task is taken
      /// under the lock but awaited after the lock is released, because a lock cannot be held
      /// across an await. It returns null if the key differs or nothing is pending.
      /// </summary>
      private async Task<IReadOnlyList<Debugger.Common.ExpressionCallSite>> TryGetExpressionListAsync(Entry otherKey)
      {
        Task<IReadOnlyList<Debugger.Common.ExpressionCallSite>> task;
        lock (this)
        {
          if (!myKey.Equals(otherKey)) return null;
          var result = myExpressionList;
          if (result != null) return result;

          task = myTask;
        }

        if (task == null)
          return null;
        return await task;
      }

      public async Task<IReadOnlyList<Debugger.Common.ExpressionCallSite>> GetOrUpdateAsync(string filePath,
                                                                                            int startLine, int startCol,
                                                                                            int endLine, int endCol,
                                                                                            Debugger.Common.IExpressionRangeProvider provider)
      {
        // The generation is captured first; each later comparison detects an Invalidate that
        // happened while this call was waiting.
        long timestamp = myTimestamp;
        var otherKey = new Entry(filePath, startLine, startCol, endLine, endCol);

        var expressionList = TryGetExpressionList(otherKey) ?? await TryGetExpressionListAsync(otherKey);
        if (expressionList != null) return expressionList;

        if (timestamp != myTimestamp) return null;

        // A new provider request starts only when neither a finished list nor a pending task
        // exists for this key.
        var task = provider.GetExpressionListForRangeAsync(filePath, startLine, startCol, endLine, endCol);
        // Publishing the task under the lock lets concurrent callers for the same range await this
        // request through TryGetExpressionListAsync instead of starting another.
        lock (this)
        {
          if (timestamp != myTimestamp) return null;

          myKey = otherKey;
          myTask = task;
        }

        var result = await task;
        
        // The result is stored only if no Invalidate ran during the await; otherwise null is
        // returned and the cache stays empty.
        lock (this)
        {
          if (timestamp != myTimestamp) return null;

          myKey = otherKey;
          myExpressionList = result;
          myTask = null;

          return result;
        }

      }
    }

    /// <summary>
    /// Holders are processed one after another, and each may wait up to HostRequestTimeOut. With
    /// three slow name tasks, the call can therefore block for about 30 seconds. A holder whose
    /// name resolves to "Foo" yields a read-only local named "Foo returned".
    /// </summary>
    public Mono.Debugging.Evaluation.AdditionalLocal<ICorValue>[] GetAdditionalLocals(CorEvaluationContext ctx)
    {
      if (!IsEnabled)
        return EmptyArray<Mono.Debugging.Evaluation.AdditionalLocal<ICorValue>>.Instance;

      using (myLogger.Trace().StopwatchCookie("Collect return values"))
      {
        return myCollectedReturnValues
          .SelectNotNull(holder =>
          {
            var functionName = holder.TryGetFunctionName(HostRequestTimeOut, ctx.CancellationToken);
            if (functionName.IsNullOrEmpty())
            {
              myLogger.Warn($"Could not get function name for {HostRequestTimeOut} ms");
              return null;
            }

            string name = functionName + " returned"; 
            var value = CorValue.Create(() => holder.Value);
            return new Mono.Debugging.Evaluation.AdditionalLocal<ICorValue>(name, value, ObjectValueFlags.LocalVariable | ObjectValueFlags.ReadOnly);
          })
          .ToArray();
      }
    }

    public void BeforeStepInto(CorStepContext stepContext)
    {
    }

    /// <summary>
    /// A step out returns to the caller, so the breakpoints are placed in the caller's frame just
    /// after the current call site.
    /// </summary>
    public void BeforeStepOut(CorStepContext stepContext)
    {
      if (!IsEnabled)
        return;

      if (stepContext.Frame != null)
      {
        SetReturnValueBreakpointsOut(stepContext.Frame);
      }
    }

    public void BeforeStepOver(CorStepContext stepContext)
    {
      if (!IsEnabled)
        return;

      var frame = stepContext.Frame;
      if (frame == null)
        return;
      
      // Needs the IL range of the current sequence point; it acts only on the first step-over
      // since the last clear.
      if (stepContext.CurrentSequencePoint.HasValue && myFirstStep)
      {
        SetReturnValueBreakpointsOver(frame, stepContext.CurrentSequencePoint.Value);
      }
    }

    public void BeforeSmartStepInto(SmartStepIntoInfo smartStepIntoInfo)
    {
    }

    public void OnDebuggerBreak()
    {
    }
    
    /// <summary>
    /// Matches the hit breakpoint by reference. Once a match is found, the breakpoint counts as
    /// handled even if reading the value fails: failures are logged, the process is continued, and
    /// true is returned so the stop is not shown to the user. If there is no active frame, the loop
    /// ends and false is returned without continuing.
    /// </summary>
    bool IEarlyBreakpointHandler.TryHandleBreakpoint(ICorDebugThread thread, ICorDebugBreakpoint breakpoint)
    {
      if (!IsEnabled)
        return false;

      foreach (var retValBreakpoint in myReturnValueBreakpoints)
      {
        try
        {
          if (retValBreakpoint.Breakpoint != breakpoint)
            continue;

          var frame = thread.GetActiveFrame();
          if (frame == null)
            break;

          // The breakpoint lies in the calling function, so that function's module supplies the
          // symbols and metadata used for naming.
          var function = retValBreakpoint.Breakpoint.GetFunction();
          var module = function.GetModule();
          var reader = mySession.GetReaderForModule(module);
          var metadata = mySession.GetMetadataForModule(module);
          var (functionName, shortName) = ReturnValueBreakpointUtil.GetFunctionAndShortName(retValBreakpoint, metadata);

          var task = TryGetFunctionNameAsync(function, reader, retValBreakpoint, shortName, functionName);
          try
          {
            UpdateReturnValues(frame, retValBreakpoint, task);
          }
          catch (Exception e)
          {
            myLogger.Warn(e, "Get return value failed");
          }
        }
        catch (Exception e)
        {
          myLogger.Error(e, "Failed to update return values");
        }

        thread.GetProcess().ContinueAllThreadsWithTimeStamp(mySession);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Asks the IL frame for the return value at the call instruction's IL offset. A null reference
    /// is stored as-is, because it has no object to hold on to. Otherwise a handle is taken when
    /// GetHandle provides one, and the raw frame value is kept when it does not.
    /// </summary>
    private void UpdateReturnValues(ICorDebugFrame frame, ReturnValueBreakpoint retValBreakpoint, Task<string> functionNameTask)
    {
      var ilFrame3 = frame.QIStrong<ICorDebugILFrame3>();
      ilFrame3.GetReturnValueForILOffset(retValBreakpoint.IlOffset, out var returnValue)
        .AssertSucceeded("ilFrame3.GetReturnValueForILOffset(retValBreakpoint.IlOffset, out var returnValue)");
      var refValue = returnValue.QI<ICorDebugReferenceValue>();
      if (refValue?.IsNull() == true)
      {
        var asyncHolder = new ReturnValueAsyncHolder(functionNameTask, returnValue, myLogger);
        myCollectedReturnValues.Add(asyncHolder);
        return;
      }

      // We already have ref of returned value, so one from ILFrame is not needed
      var handle = returnValue.GetHandle();
      if (handle != null)
      {
        returnValue = handle.QIStrong<ICorDebugValue>();
      }
      var holder = new ReturnValueAsyncHolder(functionNameTask, returnValue, myLogger);
      myCollectedReturnValues.Add(holder);
    }

    /// <summary>
    /// Falls back to the metadata-derived functionName when there is no symbol reader, no visible
    /// sequence point at or before the call, no usable source path, or no matching call site. It
    /// uses the last sequence point whose offset does not exceed the call's IL offset. It first
    /// tries the cache synchronously; on a miss it resolves the path on the thread pool and fetches
    /// the call sites through the cache.
    /// </summary>
    private async Task<string> TryGetFunctionNameAsync(ICorDebugFunction callerFunction,
                                                       Debugger.Common.ManagedSymbols.IManagedSymbolReader reader,
                                                       ReturnValueBreakpoint retValBreakpoint,
                                                       string shortName,
                                                       string functionName)
    {
      if (reader == null)
        return functionName;

      var token = callerFunction.GetToken();
      var managedSymbolMethod = reader.GetMethod(token);
      var sequencePoint = managedSymbolMethod?.SequencePoints
        .LastOrDefault(x => x.Offset <= retValBreakpoint.IlOffset);
      if (sequencePoint == null || sequencePoint.IsHidden)
        return functionName;

      var expressionList = myLastExpressionList.TryGetExpressionList(
        Debugger.Common.Utils.DebugPathsUtils.ResolveUserPathOrConvertUrl(sequencePoint.Document.Url).Path,
        sequencePoint.StartLine,
        sequencePoint.StartColumn,
        sequencePoint.EndLine,
        sequencePoint.EndColumn);

      if (expressionList == null)
      {
        // Resolving the path may run a checksum comparison on the file, so it is moved off the
        // calling thread.
        var realPath = await Task.Run(() => TryGetRealPath(sequencePoint));
        if (realPath.IsNullOrEmpty())
          return functionName;

        expressionList = await UpdateExpressionListAsync(realPath, sequencePoint);
      }
      

      return TryGetFunctionName(retValBreakpoint, shortName, expressionList) ?? functionName;
    }

    /// <summary>
    /// Returns null for an empty path. It also returns null when the document has a checksum, the
    /// file exists on the debugging machine, and the hash check reports false; only an explicit
    /// false rejects the file.
    /// </summary>
    private string TryGetRealPath(Debugger.Common.ManagedSymbols.IManagedSequencePoint sequencePoint)
    {
      var underLocalPath = Debugger.Common.Utils.DebugPathsUtils.ResolveUserPathOrConvertUrl(sequencePoint.Document.Url);
      var filePath = underLocalPath.Path;
      if (filePath.IsNullOrEmpty())
        return null;

      var sourceFileChecksum = sequencePoint.Document.Checksum;
      if (sourceFileChecksum != null
          && underLocalPath.ExistsOnDebugMachine()
          && mySession.HashChecker.CheckHash(FileSystemPath.TryParse(filePath), sourceFileChecksum) == false)
      {
        return null;
      }

      return filePath;
    }

    /// <summary>
    /// CallIndex selects a call site within the statement's expression list. The pick is accepted
    /// only if that site's metadata name equals shortName, which guards against a list whose order
    /// does not match the IL. For example, CallIndex 2 with a two-element list returns null.
    /// </summary>
    private static string TryGetFunctionName(ReturnValueBreakpoint retValBreakpoint,
                                             string shortName,
                                             IReadOnlyList<Debugger.Common.ExpressionCallSite> expressionList)
    {
      if (expressionList.IsNullOrEmpty()
          || retValBreakpoint.CallIndex < 0
          || retValBreakpoint.CallIndex >= expressionList.Count)
      {
        return null;
      }

      var callSite = expressionList[retValBreakpoint.CallIndex];
      if (callSite.MetadataName != shortName)
      {
        return null;
      }

      return callSite.ExpressionText;
    }

    private async Task<IReadOnlyList<Debugger.Common.ExpressionCallSite>> UpdateExpressionListAsync(string realPath, Debugger.Common.ManagedSymbols.IManagedSequencePoint sequencePoint)
    {
      return await myLastExpressionList.GetOrUpdateAsync(realPath,
        sequencePoint.StartLine,
        sequencePoint.StartColumn,
        sequencePoint.EndLineOrStartLineIfInvalid(),
        sequencePoint.EndColumnOrMaxValue(),
        myExpressionRangeProvider);
    }

    /// <summary>
    /// The flag is cleared before the try, so a failure here is not retried until the next clear.
    /// An end offset of uint.MaxValue is handled by the step-out logic in the caller's frame; any
    /// other range is scanned in the current function.
    /// </summary>
    private void SetReturnValueBreakpointsOver(ICorDebugFrame activeframe, COR_DEBUG_STEP_RANGE range)
    {
      myFirstStep = false;
      
      try
      {
        var function = activeframe.GetFunction();
        var ilCode = function.GetILCode();
        var nativeCode = function.GetNativeCode();
        var nativeCode3 = nativeCode.QIStrong<ICorDebugCode3>();
        if (range.endOffset == uint.MaxValue)
        {
          SetReturnValueBreakpointsOut(activeframe);
        }
        else
        {
          SetReturnValueBreakpoints(range.startOffset, range.endOffset, ilCode, nativeCode3);
        }
      }
      catch (Exception e)
      {
        myLogger.Warn(e, "Failed to set return value breakpoints (over)");
      }
    }

    /// <summary>
    /// Finds the statement in the caller that contains the caller's IP, and counts the calls from
    /// that statement's start to the IP. For example, with a statement starting at 0x10, calls at
    /// 0x12 and 0x18, and an IP of 0x18, GetCallIndex returns 1. Only the first call at or after
    /// the IP gets breakpoints, and they are tagged with that precomputed index.
    /// </summary>
    private void SetReturnValueBreakpointsOut(ICorDebugFrame currentFrame)
    {
      try
      {
        var caller = currentFrame.GetCaller();
        if (caller == null)
          return;

        var ilFrame = caller.QIStrong<ICorDebugILFrame>();
        ilFrame.GetIP(out var callOffset, out _).AssertSucceeded("Could not get ip from IL frame");
        var callerFunction = ilFrame.GetFunction();
        var ilCode = callerFunction.GetILCode();
        var nativeCode = callerFunction.GetNativeCode();
        var nativeCode3 = nativeCode.QIStrong<ICorDebugCode3>();
        var reader = mySession.GetReaderForModule(callerFunction.GetModule());
        var methodSymbols = reader.GetMethod(callerFunction.GetToken());

        int predefinedCallIndex = -1;
        if (methodSymbols != null)
        {
          Debugger.Common.ManagedSymbols.IManagedSequencePoint lastSequencePoint = null;
          foreach (var sequencePoint in methodSymbols.SequencePoints)
          {
            if (sequencePoint.Offset > callOffset)
            {
              break;
            }

            lastSequencePoint = sequencePoint;
          }

          if (lastSequencePoint != null)
          {
            predefinedCallIndex = GetCallIndex((uint) lastSequencePoint.Offset, uint.MaxValue, callOffset, ilCode);
          }
        }

        SetReturnValueBreakpoints(callOffset, uint.MaxValue, ilCode, nativeCode3, onlyFirst: true, usePsi: false,
          predefinedCallIndex: predefinedCallIndex);
      }
      catch (Exception e)
      {
        myLogger.Warn(e, "Failed to set return value breakpoints (out)");
      }
    }

    /// <summary>
    /// Invalidates the expression cache, deactivates and forgets all breakpoints, disposes the
    /// captured values, and re-arms myFirstStep. Everything runs in one try, so an exception stops
    /// the remaining steps and is logged.
    /// </summary>
    internal void ClearReturnValueInfo()
    {
      try
      {
        myLastExpressionList.Invalidate();
        foreach (var retValBreakpoint in myReturnValueBreakpoints)
        {
          retValBreakpoint.Breakpoint.Activate(false);
        }

        myReturnValueBreakpoints.Clear();
        foreach (var holder in myCollectedReturnValues)
        {
          holder.Dispose();
        }

        myCollectedReturnValues.Clear();
        myFirstStep = true;
      }
      catch (Exception e)
      {
        myLogger.Error(e, "Failed to ClearReturnValueInfo");
      }
    }

    /// <summary>
    /// The IL is read from offset start, so reader positions are relative to start and are
    /// converted back by adding start. With end set to uint.MaxValue, the bound becomes the length
    /// of the code, so the scan runs to the end of the method. Each call, callvirt or newobj whose
    /// live-offset query succeeds gets one breakpoint per returned native offset.
    /// </summary>
    private void SetReturnValueBreakpoints(uint start, uint end, ICorDebugCode ilCode, ICorDebugCode3 nativeCode3, bool onlyFirst = false, bool usePsi = true, int predefinedCallIndex = -1)
    {
      var callIndex = 0;
      var length = end - start;
      
      var bytes = ilCode.GetEntireCode(start);
      var memoryStream = new MemoryStream(bytes);
      var binaryReader = new BinaryReader(memoryStream);
      while (binaryReader.BaseStream.Position < Math.Min(length, bytes.Length))
      {
        var position = binaryReader.BaseStream.Position;
        var instruction = ILMethodBody.DecodeInstruction(null, binaryReader);
        var code = instruction.Code.Value;
        var isCall = code == OpcodeValue.Call || code == OpcodeValue.Callvirt;
        // Capacity of the buffer passed to GetReturnValueLiveOffset; no more than this many native
        // offsets are requested per call instruction.
        const int MaxReturnValueIntervals = 8;
        if (isCall || code == OpcodeValue.Newobj)
        {
          uint[] internalArray = new uint[MaxReturnValueIntervals];
          var offset = (uint) position + start;
          var returnValueLiveOffset = nativeCode3.GetReturnValueLiveOffset(offset, MaxReturnValueIntervals, out var count, internalArray);
          if (!returnValueLiveOffset.FAILED())
          {
            for (var i = 0; i < count; i++)
            {
              nativeCode3.QueryInterface<ICorDebugCode>().CreateBreakpoint(internalArray[i], out var breakpoint);
              breakpoint.Activate(true);

              uint token = 0;
              // A metadata token is recorded only for call and newobj; for callvirt it stays 0.
              if (instruction.Code.Value == OpcodeValue.Call || instruction.Code.Value == OpcodeValue.Newobj)
                token = ((MetadataToken) instruction.Operand).Value;

              // When usePsi is false, the index computed by the caller is used instead of this
              // method's running counter.
              myReturnValueBreakpoints.Add(new ReturnValueBreakpoint(breakpoint, offset, token, usePsi ? callIndex : predefinedCallIndex));
              callIndex++;
            }

            // With onlyFirst, the scan stops after the first call instruction whose live-offset
            // query succeeded.
            if (onlyFirst)
              return;
          }
        }
      }
    }

    /// <summary>
    /// Scans IL from start and returns the zero-based count of call, callvirt and newobj
    /// instructions that come before the first such instruction at or after callOffset. It returns
    /// -1 if there is none.
    /// </summary>
    private int GetCallIndex(uint start, uint end, uint callOffset, ICorDebugCode ilCode)
    {
      var callIndex = 0;
      var length = end - start;
      
      var bytes = ilCode.GetEntireCode(start);
      var memoryStream = new MemoryStream(bytes);
      var binaryReader = new BinaryReader(memoryStream);
      while (binaryReader.BaseStream.Position < Math.Min(length, bytes.Length))
      {
        var position = start + binaryReader.BaseStream.Position;
        var instruction = ILMethodBody.DecodeInstruction(null, binaryReader);
        var code = instruction.Code.Value;
        var isCall = code == OpcodeValue.Call || code == OpcodeValue.Callvirt;
        if (isCall || code == OpcodeValue.Newobj)
        {
          if (position >= callOffset)
            return callIndex;
          callIndex++;
        }
      }

      return -1;
    }
  }
}
