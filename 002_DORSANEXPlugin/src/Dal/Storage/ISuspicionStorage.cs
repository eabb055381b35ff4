/*
 * Stores stack frames, stack traces and suspicions. Frames and traces go through GetOrCreate
 * methods, suspicions only through Create, and each kind is read back by its id.
 */
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Dal.Storage
{
  public interface ISuspicionStorage
  {
    StackFrameId GetOrCreateStackFrame(StackFrame stackFrame);
    StackFrame   GetStackFrame(StackFrameId stackFrameId);

    StackTraceId GetOrCreateStackTrace(StackTrace stackTrace);
    StackTrace   GetStackTrace(StackTraceId stackTraceId);

    SuspicionId CreateSuspicion(Suspicion suspicion);
    Suspicion   GetSuspicion(SuspicionId suspicionId);
  }
}
