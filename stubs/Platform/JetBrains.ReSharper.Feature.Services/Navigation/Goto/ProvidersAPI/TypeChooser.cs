// Stand-in for the IDE's go-to features
// (JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI.TypeChooser): the settings of an edit box that
// completes type names. Plain: the completion offers the solution's types by short name.
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Controls.GotoByName;
using JetBrains.Application.UI.Controls.JetPopupMenu;
using JetBrains.Application.UI.Controls.JetPopupMenu.Detail;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI
{
  public static class TypeChooser
  {
    public static CompletionPickerSettings CreateSettings(Lifetime lifetime, ISolution solution, LibrariesFlag libraries, PsiLanguageType language,
      IShellLocks locks, IMainWindowPopupWindowContext popupWindowContext)
    {
      var model = new GotoByNameModel(lifetime);
      foreach (var type in solution.GetPsiServices().Symbols.GetAllTypeElements())
        model.Items.Add(new JetPopupMenuItem(type, new SimpleMenuItem(type.ShortName, null, null)));
      var settings = new CompletionPickerSettings();
      settings.CompletionModel.Value = model;
      return settings;
    }
  }
}
