using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// One resolved frame: the method, and the source document and range when the debug symbols know them.
  /// </summary>
  public class StackFrame
  {
    public StackFrame(Method method, [CanBeNull] Document document, [CanBeNull] SequencePoint sequencePoint)
    {
      Method = method;
      Document = document;
      SequencePoint = sequencePoint;
    }

    public StackFrameId Id { get; set; }
    public Method Method { get; }
    [CanBeNull] public Document Document { get; }
    [CanBeNull] public SequencePoint SequencePoint { get; }

    /// <summary>
    /// A frame whose source is known, so it is code of the solution rather than of a library.
    /// </summary>
    public bool IsUserCode => SequencePoint != null && Document != null;

    public override string ToString() => SequencePoint == null ? Method.ToString() : Method + " in " + SequencePoint;
  }
}
