using DORSANEX.Plugin.Model;

namespace DORSANEX.Plugin.Presentation.CodeVision
{
  /// <summary>
  /// An issue shown over the code of one of its frames.
  /// </summary>
  public class CodeVisionIssue
  {
    public CodeVisionIssue(Issue issue, StackFrame frame)
    {
      Issue = issue;
      Frame = frame;
    }

    public Issue Issue { get; }
    public StackFrame Frame { get; }
  }
}
