/*
 * Builds the list of calls a user can choose to step into from the current line of a stopped
 * thread. It finds the top frame's method in the symbol document by metadata token. It then
 * locates the sequence point at the current IL offset and the point after it. Finally it asks the
 * module metadata for step-into elements within that IL range. A missing piece at any stage yields
 * null.
 */
using System.Linq;
using Debugger.Common;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.Threads;
using Mono.Debugging.Client;
using Mono.Debugging.Soft;
using Mono.Debugging.Soft.Threads;
using Mono.Debugging.Utils;
using Mono.Debugger.Soft;
using Mono.Debugging.Soft.MdbSymbols;

namespace Mono.Debugger.Soft
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftSmartStepIntoProvider : SmartStepIntoProvider
  {
    private readonly SoftDebuggerSession mySession;
    private readonly SoftThreadsManager myThreadsManager;

    public SoftSmartStepIntoProvider(ILogger logger, SoftDebuggerSession session, SoftThreadsManager threadsManager)
      : base(logger, session.ExpressionRangeProvider)
    {
      mySession = session;
      myThreadsManager = threadsManager;
    }

    public override SmartStepIntoInfo GetSmartStepIntoInfo(long threadId)
    {
      var thread = myThreadsManager.GetThreadById(threadId);
      if (thread == null)
        return null;

      var stackFrames = thread.Thread.GetFrames();
      if (stackFrames.IsEmpty())
        return null;

      var topFrame = stackFrames[0];
      var topFrameMethod = topFrame.Method;

      var moduleInfo = mySession.AppDomainsManager.GetOrCreateModuleInfo(topFrameMethod.DeclaringType.Module);

      var topFramePath = topFrame.GetSymbolUrl();
      var topFramePathSymbolManager = topFramePath != null ? DebugPathsUtils.GetPathSymbolManager(topFramePath, mySession.PathResolutionManager) : null;

      var document = topFramePathSymbolManager?.TryGetDocumentForModule(moduleInfo);
      // The symbol document's method is matched to the frame's method by metadata token.
      var method = document?.Methods.FirstOrDefault(method => method.Token == topFrameMethod.MetadataToken);

      if (method == null)
        return null;

      var topFrameIlOffset = topFrame.ILOffset;
      var currentSequencePoint = method.GetCurrentSequencePoint((uint)topFrameIlOffset);
      if (currentSequencePoint == null)
        return null;

      IManagedSequencePoint? nextSequencePoint = null;

      // For Mdb points, the current/next pair is replaced by the one found from the source
      // expression range that starts at the current point's line and column. This happens only
      // when the range is non-empty and the lookup returns a pair.
      if (currentSequencePoint is ManagedMdbSequencePoint)
      {
        var expressionRange = RangeProvider.GetExpressionRangeForStartOffset(topFramePathSymbolManager.ResolveBestUserPath().Path, currentSequencePoint.StartLine, currentSequencePoint.StartColumn);
        if (!expressionRange.IsEmpty)
        {
          var sequencePoints = method.GetCurrentAndNextSequencePointsByExpressionRange(expressionRange);
          if (sequencePoints != null)
          {
            currentSequencePoint = sequencePoints.Item1;
            nextSequencePoint = sequencePoints.Item2;
          }
        }
      }

      // If no next point was found above, it comes from the method's own sequence points.
      nextSequencePoint ??= ManagedSymbolsUtil.GetNextSequencePoint(method, currentSequencePoint);

      if (nextSequencePoint == null)
        return null;

      var sequencePointStartOffset = currentSequencePoint.Offset;
      // A next point at or before the start leaves the range open-ended. For example, start 0x10
      // with next 0x08 gives an end of int.MaxValue.
      var sequencePointEndOffset = nextSequencePoint.Offset > sequencePointStartOffset ? nextSequencePoint.Offset : int.MaxValue;

      var methodMetadata = moduleInfo.Metadata;
      if (methodMetadata == null)
        return null;

      var elements = MetadataUtil.FetchSmartStepIntoElements((uint)topFrameMethod.MetadataToken, methodMetadata, sequencePointStartOffset, sequencePointEndOffset);
      if (elements == null)
        return null;

      // The default selection is the first element at or after the current IL offset. If there is
      // none, the index equals the element count, one past the last element.
      var currentStepIntoElement = elements.FirstOrDefault(el => el.Offset >= topFrameIlOffset);
      var defaultSmartStepIntoElement = currentStepIntoElement != null ? elements.IndexOf(currentStepIntoElement) : elements.Count;

      CustomizeSmartStepIntoElements(elements, currentSequencePoint);

      // The method token and the range end travel with the elements; -1 fills the second index.
      return new SmartStepIntoInfo(defaultSmartStepIntoElement, -1, elements, (uint)topFrameMethod.MetadataToken, (uint)sequencePointEndOffset);
    }

  }
}
