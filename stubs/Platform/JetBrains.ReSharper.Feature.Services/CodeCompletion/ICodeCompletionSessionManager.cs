// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.ICodeCompletionSessionManager): runs completion sessions; a
// dynamic lookup runs its session again for a new prefix.
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Lookup;
using JetBrains.TextControl;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion
{
  public interface ICodeCompletionSessionManager
  {
    void ReRunSession(ITextControl textControl, ISolution solution, LookupFocusBehaviour focusBehaviour);
  }
}
