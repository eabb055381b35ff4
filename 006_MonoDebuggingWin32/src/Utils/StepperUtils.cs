/*
 * Collects in one call what the steppers need to know about where a thread stopped, and maps an IL
 * offset to its sequence-point range. GetStepProperties goes from the active frame to its
 * function, module, symbol method and metadata, and each value becomes null or zero when the one
 * before it is missing. It then reads the IL offset and passes it to GetCurrentSequencePoint.
 */
using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Metadata.Reader.API;
using JetBrains.UI.Interop;

namespace Mono.Debugging.Win32.Utils
{
  public static class StepperUtils
  {
    public static (ICorDebugProcess, ICorDebugFrame, ICorDebugFunction, ICorDebugModule, IManagedSymbolMethod,
      MethodSpecification, uint, uint, COR_DEBUG_STEP_RANGE?) GetStepProperties(
        [NotNull] CorDebuggerSession session,
        [NotNull] ICorDebugThread debugThread)
    {
      var frame = debugThread.GetActiveFrame();
      var process = debugThread.GetProcess();
      var debugFunction = frame?.GetFunction();
      var module = debugFunction?.GetModule();
      uint methodToken = debugFunction?.GetToken() ?? 0;
      var symbolReader = module == null ? null : session.GetReaderForModule(module, false, false);
      var method = symbolReader?.GetMethod(methodToken);
      var methodInfo = debugFunction == null ? null : CorMetadataUtil.GetMethodInfo(debugFunction, session);
      uint currentIlOffset = 0;

      // A frame that is not an IL frame leaves the offset at 0.
      var activeFrameIl = frame.QI<ICorDebugILFrame>();
      if (activeFrameIl != null)
      {
        // A failing HRESULT from GetIP is asserted rather than ignored.
        HResultsEx.AssertSucceeded(activeFrameIl.GetIP(out currentIlOffset, out _), "activeframeIl.GetIP (&offset, null)");
      }

      var currentSequencePoint = GetCurrentSequencePoint(method, currentIlOffset);

      return (process, frame, debugFunction, module, method, methodInfo, methodToken, currentIlOffset, currentSequencePoint);
    }
    public static COR_DEBUG_STEP_RANGE? GetCurrentSequencePoint(
        [CanBeNull] IManagedSymbolMethod method, uint currentIlOffset)
    {
      if (method == null) return null;

      COR_DEBUG_STEP_RANGE? currentSequencePoint = null;
      var sequencePoints = method.SequencePoints;
      // Assumes the sequence points are sorted by offset. It finds the first point past the offset
      // and spans from the point before it. For points 0, 5 and 12, offset 7 gives [5,12), and
      // offset 5 also gives [5,12). For points 3 and 8, offset 1 gives [0,3).
      for (int i = 0; i < sequencePoints.Count; i++)
      {
        if (sequencePoints[i].Offset > currentIlOffset)
        {
          var step_range = new COR_DEBUG_STEP_RANGE
          {
            startOffset = (uint) (i == 0 ? 0 : sequencePoints[i - 1].Offset),
            endOffset = (uint) sequencePoints[i].Offset
          };
          currentSequencePoint = step_range;
          break;
        }
      }
      // An offset at or past the last point spans to uint.MaxValue: for points 0, 5 and 12, offset
      // 12 gives [12,MaxValue]. A method with no points yields null.
      if (!currentSequencePoint.HasValue && sequencePoints.Count > 0)
      {
        var step_range = new COR_DEBUG_STEP_RANGE
        {
          startOffset = (uint) sequencePoints[sequencePoints.Count - 1].Offset,
          endOffset = uint.MaxValue
        };
        currentSequencePoint = step_range;
      }

      return currentSequencePoint;
    }
  }
}
