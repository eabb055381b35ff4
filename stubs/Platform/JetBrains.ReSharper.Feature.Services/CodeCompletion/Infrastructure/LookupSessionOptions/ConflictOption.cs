// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupSessionOptions.ConflictOption): a session
// option telling of a conflict the completion would cause. Plain: a data object.
using JetBrains.ReSharper.Feature.Services.Refactorings;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupSessionOptions
{
  public class ConflictOption : ILookupOption
  {
    public ConflictOption(string text, ConflictSeverity severity)
    {
      Text = text;
      Severity = severity;
    }

    public string Text { get; }
    public ConflictSeverity Severity { get; }
  }
}
