namespace Mono.Debugging.Client
{
  /// <summary>
  /// If process is suspended after breakpoint hit in other thread and use process 'step over'
  /// hit other breakpoint or finish stepping, we should issue one more async break to resume other thread.
  /// See CsharpSessionManager#IssueResumeThread commentary
  /// </summary>
  public class ThreadResumableProcessInfo : ProcessInfo
  {
    public ThreadResumableProcessInfo(long id, string name, int? threadId) : base(id, name)
    {
      ThreadId = threadId;
    }

    public int? ThreadId { get; }
  }
}
