// Stand-in for the IDE's go-to controllers and type chooser (JetBrains.ReSharper.Feature.Services.Navigation.Goto.*,
// .UI.CompletionPicker): the completion list of a go-to popup, its items (stubs/Platform's popup menu items) and the
// declared-element chooser (the picker's settings, components and edit box are stubs/Platform's and stubs/PlatformWpf's).
// Plain: a controller keeps its settings; the popup and its completion list are the host's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Controls.JetPopupMenu.Detail;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Psi;
using JetBrains.UI.RichText;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI
{
  /// <summary>Which characters of an item matched what the user typed.</summary>
  public class MatchingInfo
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Occurrences
{
  /// <summary>Makes the presentation of occurrences.</summary>
  public class OccurrencePresentationManager
  {
    public static readonly OccurrencePresentationManager Instance = new OccurrencePresentationManager();

    public MenuItemDescriptor DescribeOccurrenceWithMatchingChars(IOccurrence occurrence, OccurrencePresentationOptions options, MatchingInfo matchingInfo) =>
      new MenuItemDescriptor(occurrence) {Text = new RichText(occurrence.ToString())};
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.Goto.Controllers
{
  /// <summary>The controller of a go-to popup with completion.</summary>
  public interface ICompletionGotoController
  {
    bool LibrariesFlagAutoSwitch { get; set; }
    object Model { get; }
  }

  /// <summary>The go-to-type popup's controller: describes the types found and executes the one chosen.</summary>
  public abstract class GotoTypeController : ICompletionGotoController
  {
    protected GotoTypeController(Lifetime lifetime, ISolution solution, LibrariesFlag librariesFlag, string itemKind, IShellLocks locks,
      IMainWindowPopupWindowContext popupWindowContext, bool enableMulticore)
    {
      Lifetime = lifetime;
      Solution = solution;
      LibrariesFlag = librariesFlag;
    }

    public Lifetime Lifetime { get; }
    public ISolution Solution { get; }
    public LibrariesFlag LibrariesFlag { get; }
    public bool LibrariesFlagAutoSwitch { get; set; } = true;
    public object Model => this;

    protected abstract bool ExecuteItem(JetPopupMenuItem item, ISignal<bool> closeBeforeExecute);
    protected abstract JetPopupMenuItem Describe(IOccurrence occurrence, MatchingInfo matchingInfo);
    protected OccurrencePresentationOptions GetPresentationOptions() => new OccurrencePresentationOptions();
  }
}

namespace JetBrains.ReSharper.Feature.Services.UI.CompletionPicker
{
  using JetBrains.ReSharper.Feature.Services.Navigation.Goto.Controllers;

  /// <summary>Chooses a declared element by completion.</summary>
  public abstract class DeclaredElementChooser
  {
    protected ICompletionGotoController myCompletionController;

    protected DeclaredElementChooser(Lifetime lifetime, ISolution solution, KnownLanguage language, Func<ICompletionGotoController> createCompletionController)
    {
      Lifetime = lifetime;
      Solution = solution;
      Language = language;
      Settings = new CompletionPickerSettings(lifetime);
      CompletionItemsPassFilter = new Property<Func<IDeclaredElement, bool>>(lifetime, "CompletionItemsPassFilter", element => true);
      InitCompletion(createCompletionController);
    }

    public Lifetime Lifetime { get; }
    public ISolution Solution { get; }
    public KnownLanguage Language { get; }
    public CompletionPickerSettings Settings { get; }
    public IProperty<Func<IDeclaredElement, bool>> CompletionItemsPassFilter { get; }

    protected abstract bool Filter(IDeclaredElement element);
    protected abstract void InitCompletion(Func<ICompletionGotoController> createCompletionController);
    protected ISymbolScope GetDeclarationsCache() => Solution.GetPsiServices().Symbols;

    /// <summary>The types of the namespace that pass the filter.</summary>
    protected IEnumerable<IDeclaredElement> GetItems(INamespace ns) =>
      GetDeclarationsCache().GetAllTypeElements().Where(type => Equals(type.GetContainingNamespace(), ns) && Filter(type)).ToList();
  }
}
