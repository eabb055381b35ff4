// Stand-in for the IDE's occurrences (JetBrains.ReSharper.Feature.Services.Occurrences.IOccurrence): a place in the
// code (or anything else) that a search found and a browser lists: its text, kind, navigation and what encloses it.
using JetBrains.Application.UI.PopupLayout;
using JetBrains.IDE;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.Occurrences
{
  public interface IOccurrence
  {
    ISolution GetSolution();
    OccurrenceType OccurrenceType { get; }
    bool IsValid { get; }
    OccurrencePresentationOptions PresentationOptions { get; set; }
    bool Navigate(ISolution solution, PopupWindowContextSource windowContext, bool transferFocus, TabOptions tabOptions = TabOptions.Default);
    string DumpToString();
    TextRange GetTextRange();
    ProjectModelElementEnvoy GetProjectModelElementEnvoy();
    DeclaredElementEnvoy<ITypeMember> GetTypeMember();
    DeclaredElementEnvoy<ITypeElement> GetTypeElement();
    DeclaredElementEnvoy<INamespace> GetNamespace();
  }
}
