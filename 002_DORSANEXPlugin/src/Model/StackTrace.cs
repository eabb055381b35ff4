using System.Linq;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// Frames of one call stack, innermost first; a frame whose address maps to no loaded method is
  /// null. The id is set once the trace is stored.
  /// </summary>
  public class StackTrace
  {
    public StackTraceId Id { get; set; }
    public StackFrame[] StackFrames { get; set; }

    /// <summary>
    /// The innermost frame in user code, or null when there is none.
    /// </summary>
    [CanBeNull]
    public StackFrame FirstUserFrame => StackFrames.FirstOrDefault(frame => frame != null && frame.IsUserCode);
  }
}
