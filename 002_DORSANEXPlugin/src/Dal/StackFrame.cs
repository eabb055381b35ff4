/*
 * Stack records held as ids. A frame pairs a method id with a sequence point id, and a trace is an
 * ordered array of frame ids. A trace hash pairs a trace id with a hash.
 */
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Dal
{
  public class StackFrame
  {
    public StackFrame(MethodId methodId, SequencePointId sequencePointId)
    {
      MethodId = methodId;
      SequencePointId = sequencePointId;
    }

    public MethodId MethodId { get; }
    public SequencePointId SequencePointId { get; }
  }

  public class StackTrace
  {
    public StackTrace(StackFrameId[] stackFrames)
    {
      StackFrames = stackFrames;
    }

    public StackFrameId[] StackFrames { get; }
  }

  public class StackTraceHash
  {
    public StackTraceId StackTraceId { get; }
    public Model.Hash Hash { get; }
  }
}
