using System.Collections.Generic;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Endless id sequences, each starting at 1, so the default id (0) is never handed out and can mark
  /// "no id". Every call starts a new sequence; a storage keeps one enumerator for its lifetime.
  /// </summary>
  public static class IdGenerator
  {
    private static IEnumerable<TId> Generate<TId>(System.Func<long, TId> create)
    {
      for (long value = 1;; value++)
        yield return create(value);
    }

    public static IEnumerable<IssueId> GetIssueIdGenerator() => Generate(v => new IssueId(v));
    public static IEnumerable<OccurrenceId> GetOccurrenceIdGenerator() => Generate(v => new OccurrenceId(v));
    public static IEnumerable<StackTraceId> GetStackTraceIdGenerator() => Generate(v => new StackTraceId(v));
    public static IEnumerable<StackFrameId> GetStackFrameIdGenerator() => Generate(v => new StackFrameId(v));
    public static IEnumerable<SequencePointId> GetSequencePointIdGenerator() => Generate(v => new SequencePointId(v));
    public static IEnumerable<MethodId> GetMethodIdGenerator() => Generate(v => new MethodId(v));
    public static IEnumerable<MethodNamePartsId> GetMethodNamePartsIdGenerator() => Generate(v => new MethodNamePartsId(v));
    public static IEnumerable<ModuleId> GetModuleIdGenerator() => Generate(v => new ModuleId(v));
    public static IEnumerable<DocumentId> GetDocumentIdGenerator() => Generate(v => new DocumentId(v));
  }
}
