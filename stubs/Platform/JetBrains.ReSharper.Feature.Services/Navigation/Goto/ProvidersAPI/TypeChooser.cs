// Stand-in for the IDE's navigation (JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI.TypeChooser):
// the settings of a type-name completion. Plain: a data object of what it is given.
using JetBrains.Application.Threading;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI
{
  public class TypeChooser
  {
    private TypeChooser(ISolution solution, LibrariesFlag libraries, PsiLanguageType language)
    {
      Solution = solution;
      Libraries = libraries;
      Language = language;
    }

    public ISolution Solution { get; }
    public LibrariesFlag Libraries { get; }
    public PsiLanguageType Language { get; }

    public static TypeChooser CreateSettings(Lifetime lifetime, ISolution solution, LibrariesFlag libraries, PsiLanguageType language,
      IShellLocks locks, IMainWindowPopupWindowContext popupWindowContext) => new TypeChooser(solution, libraries, language);
  }
}
