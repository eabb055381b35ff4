/*
 * Builds one Edit-and-Continue active statement for a single IL frame. BuildInternal fills the
 * mutable fields step by step (IP, sequence point, module info, version, token), and
 * GetActiveStatementFlags and TryGetPositionSpan read them, so those helpers are only valid after
 * the earlier steps have run. A missing sequence point, metadata, symbol reader, method or span
 * makes the result null, and Build turns any exception into a logged error and null.
 */
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using Mono.Debugging.Win32.CorAppDomainsInfo;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.Enc
{
  public class ActiveStatementsBuilder
  {
    private readonly ILogger myLogger;
    private readonly CorDebuggerSession mySession;
    private readonly ICorDebugILFrame myFrame;
    private readonly uint myThreadId;
    /// <summary>
    /// Whether the frame is the thread's leaf frame; this decides between the leaf and non-leaf
    /// flag sets.
    /// </summary>
    private readonly bool myIsActiveFrame;
    /// <summary>
    /// The fields from here on are set during BuildInternal and are not valid before it runs.
    /// </summary>
    private uint myIp;
    private IManagedSequencePoint mySequencePoint;
    private Debugger.Common.EnC.InstructionId myInstructionId;
    private bool myMethodUpToDate;
    private uint myVersionNumber;
    private uint myFunctionToken;
    private CorModuleInfo myModuleInfo;

    public ActiveStatementsBuilder(CorDebuggerSession session, ICorDebugILFrame frame,
      uint threadId, bool isActiveFrame)
    {
      myLogger = session.Logger;
      mySession = session;
      myFrame = frame;
      myThreadId = threadId;
      myIsActiveFrame = isActiveFrame;
    }

    public Debugger.Common.EnC.ActiveStatement? Build()
    {
      try
      {
        return BuildInternal();
      }
      catch (System.Exception e)
      {
        myLogger.Error(e, "Failed to build Active Statement");
      }

      return null;
    }

    private Debugger.Common.EnC.ActiveStatement? BuildInternal()
    {
      myIp = myFrame.GetIPAndMappingResult().Item1;
      mySequencePoint =
        myFrame.GetSequencePoint(myIsActiveFrame, mySession, false, true, false);
      if (mySequencePoint == null)
        return null;

      var function = myFrame.GetFunction();
      var module = function.GetModule();
      var metadata = mySession.MetadataStorage.GetMetadataForModule(module);
      if (metadata == null)
        return null;

      // A module without a symbol reader cannot resolve the method, so no statement is built.
      myModuleInfo = mySession.AppDomainsManager.GetOrCreateModuleInfo(module);
      if (myModuleInfo.Reader == null)
        return null;

      var currentVersionNumber = function.GetCurrentVersionNumber();
      myVersionNumber = function.GetVersionNumber();
      var activeMethod = new Debugger.Common.EnC.ActiveMethod(metadata.Mvid,
        myFrame.GetFunctionToken(), myVersionNumber);
      // Equal version numbers mean the frame runs the current body. Example: a frame at version 1
      // with current version 2 is stale, so its span must come from the remapping manager.
      myMethodUpToDate = myVersionNumber == currentVersionNumber;
      myFunctionToken = function.GetToken();
      var method = myModuleInfo.Reader.GetMethod(myFunctionToken);
      if (method == null)
        return null;

      myInstructionId =
        new Debugger.Common.EnC.InstructionId(activeMethod, (int) myIp);
      // The IP sits at the statement's start only when it equals the sequence point offset
      // exactly.
      var flags = GetActiveStatementFlags(myIp == mySequencePoint.Offset);
      var span = default(Debugger.Common.EnC.PositionSpan);
      if (!TryGetPositionSpan(out span))
        return null;

      var debugPath = DebugPathsUtils.ResolveUserPathOrConvertUrl(mySequencePoint.Document.Url);
      var fileName =
        debugPath.Path;
      return new Debugger.Common.EnC.ActiveStatement(
        myInstructionId, fileName, span, flags, new[] {myThreadId});
    }

    /// <summary>
    /// Example: a leaf frame with IP 12 and a sequence point at 10 gets IsLeafFrame and
    /// PartiallyExecuted, plus MethodUpToDate if the versions match. A non-leaf frame gets
    /// NonLeafFrame and MayBeNonUserCode.
    /// </summary>
    private Debugger.Common.EnC.ActiveStatementFlags GetActiveStatementFlags(
      bool isStart)
    {
      var result = default(Debugger.Common.EnC.ActiveStatementFlags);
      if (myMethodUpToDate)
        result |= Debugger.Common.EnC.ActiveStatementFlags.MethodUpToDate;

      if (myIsActiveFrame)
      {
        result |= Debugger.Common.EnC.ActiveStatementFlags.IsLeafFrame;
        if (!isStart)
          result |= Debugger.Common.EnC.ActiveStatementFlags.PartiallyExecuted;
      }
      else
      {
        result |= Debugger.Common.EnC.ActiveStatementFlags.NonLeafFrame |
                  Debugger.Common.EnC.ActiveStatementFlags.MayBeNonUserCode;
      }

      return result;
    }


    private bool TryGetPositionSpan(out Debugger.Common.EnC.PositionSpan span)
    {
      // An up-to-date method can use its own sequence point. A stale one is looked up by module
      // MVID, method token, thread, IP and version.
      if (myMethodUpToDate)
      {
        span = mySequencePoint.ToPositionSpan();
        return true;
      }

      if (mySession.ActiveStatementsRemappingManager
        .TryGetNewPositionSpan(myModuleInfo.Mvid, myFunctionToken, myThreadId,
          (int) myIp, (int) myVersionNumber, out  var positionSpan))
      {
        span = positionSpan;
        return true;
      }

      span = default;
      // All lookup keys are logged so that a miss can be traced. Returning false makes
      // BuildInternal return null.
      myLogger.Error(
        $"Could not find position span for frame: {nameof(myModuleInfo.Mvid)}: {myModuleInfo.Mvid}, " +
        $"{nameof(myFunctionToken)}: {myFunctionToken}, " +
        $"{nameof(myThreadId)}: {myThreadId}, " +
        $"{nameof(myIp)}: {myIp}, " +
        $"{nameof(myVersionNumber)}: {myVersionNumber}");
      return false;
    }
  }
}
