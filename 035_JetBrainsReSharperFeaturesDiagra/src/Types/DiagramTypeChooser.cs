/*
 * A type picker for the type dependencies diagram. It wraps a go-to-type completion controller,
 * hides namespaces from completion, and reacts to a chosen item: if the type is already displayed
 * the descriptor navigates to it, otherwise the type is added to the diagram. The base constructor
 * receives a factory lambda, and InitCompletion builds the controller by invoking the factory it
 * is given. TryGetTypeElement separately turns a serialized type name back into a type element
 * through the declarations cache.
 */
using System;
using System.Linq;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Controls.JetPopupMenu.Detail;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.SolutionContext;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Navigation.Goto.Controllers;
using JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.Caches;
using JetBrains.ReSharper.Psi.CodeAnnotations;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.ReSharper.Feature.Services.Util;
using JetBrains.Util;
using JetBrains.Annotations;
using JetBrains.ReSharper.Psi.Search;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  /// <summary>
  /// The descriptor decides between navigating and adding; it is read only inside the selection
  /// callback set up in InitCompletion.
  /// </summary>
  public class DiagramTypeChooser : DeclaredElementChooser
  {
    /// <summary>
    /// The factory lambda captures the constructor arguments, so the controller is built only when
    /// the factory is invoked, not here.
    /// </summary>
    public DiagramTypeChooser(TypeDependenciesDiagramDescriptor typeDependenciesDiagramDescriptor, Lifetime lifetime, ISolution solution,
                              LibrariesFlag librariesFlag, KnownLanguage language, IShellLocks locks,
                              IMainWindowPopupWindowContext mainWindowPopupWindowContext)
      : base(lifetime, solution, language,
             () => CreateCompletionController(lifetime, solution, librariesFlag, locks, typeDependenciesDiagramDescriptor, mainWindowPopupWindowContext))
    {
      myTypeDependenciesDiagramDescriptor = typeDependenciesDiagramDescriptor;
    }

    /// <summary>
    /// Returns null when the language serializer cannot deserialize the name, or when the
    /// declarations cache finds no type for the resulting CLR name.
    /// </summary>
    [CanBeNull]
    public ITypeElement TryGetTypeElement([NotNull] string sFqName)
    {
      if (sFqName == null)
      {
        throw new ArgumentNullException("sFqName");
      }

      // The serializer is taken for this chooser's Language, so the format of sFqName depends on
      // that language.
      var service = LanguageManager.Instance.GetService<ITypeAnchorSerializer>(Language);

      var typeAnchor = service.Deserialize(sFqName);
      if (typeAnchor == null)
      {
        return null;
      }

      // The anchor is re-serialized as a CLR type name because the declarations cache is looked up
      // by CLR name, not by the language-specific form.
      var declarationsCache = GetDeclarationsCache();
      var serializer = new CLRTypeAnchorSerializer();
      var clrTypeName = serializer.Serialize(typeAnchor, declarationsCache);

      return declarationsCache.GetTypeElementByCLRName(clrTypeName);
    }

    /// <summary>
    /// Returns an AddOrNavigateDeclaredElementController typed as its GotoTypeController base. The
    /// descriptor and popup context are handed on to that controller.
    /// </summary>
    [NotNull]
    private static GotoTypeController CreateCompletionController(Lifetime lifetime,
                                                                 ISolution solution,
                                                                 LibrariesFlag librariesFlag,
                                                                 IShellLocks locks,
                                                                 TypeDependenciesDiagramDescriptor typeDependenciesDiagramDescriptor, 
                                                                 IMainWindowPopupWindowContext mainWindowPopupWindowContext)
    {
      return new AddOrNavigateDeclaredElementController(typeDependenciesDiagramDescriptor, lifetime, solution, librariesFlag, locks, mainWindowPopupWindowContext);
    }

    /// <summary>
    /// Non-namespace elements always pass. A namespace passes only if GetItems yields at least one
    /// item for it, so empty namespaces are filtered out.
    /// </summary>
    protected override bool Filter(IDeclaredElement element)
    {
      var nameSpace = element as INamespace;

      return nameSpace == null || GetItems(nameSpace).Any();
    }

    /// <summary>
    /// Invokes the factory once and keeps the controller. It then wires the completion model and
    /// subscribes to item translation for this chooser's Lifetime.
    /// </summary>
    protected override void InitCompletion(Func<ICompletionGotoController> FCreateCompletionController)
    {
      myCompletionController = FCreateCompletionController();
      // Turns off LibrariesFlagAutoSwitch, so the controller does not switch the libraries flag
      // automatically.
      myCompletionController.LibrariesFlagAutoSwitch = false;

      // Set a member for TypeChooser to filter out the namespaces. 
      CompletionItemsPassFilter.Value = element =>
                {
                  // Rejecting every INamespace here keeps namespaces out of the completion list
                  // entirely, in addition to Filter.
                  if (element is INamespace)
                  {
                    return false;
                  }
                  return true;
                };
            
      // The completion model shown by the settings is the controller's own model, so the items
      // offered come from the go-to-type controller.
      Settings.CompletionModel.Value = myCompletionController.Model;
      // Every translated item is asserted to be a DeclaredElementOccurrence. The real work is
      // queued under a read lock tied to the solution's lifetime rather than run inline.
      Settings.TranslateCompletionItem.Advise(Lifetime, args =>
                  {
                    var elementOccurrence = args.In.Key as DeclaredElementOccurrence;
                    Assertion.AssertNotNull(elementOccurrence, "Should be declaredelementOccurrence");

                    // Need to lock on the main thread
                    Shell.Instance.Locks.ExecuteOrQueueReadLock(Solution.GetLifetime(), "DiagramCompletion", () =>
                                                                                                                {
                                                                                                                  using (ReadLockCookie.Create())
                                                                                                                  {
                                                                                                                    // The occurrence must resolve to an ITypeElement;
                                                                                                                    // any other declared element fails the assertion.
                                                                                                                    var typeElement = elementOccurrence.GetDeclaredElement() as ITypeElement;
                                                                                                                    Assertion.AssertNotNull(typeElement, "Got not-typeElement from the TypeCHooser");

                                                                                                                    // A type already on the diagram is navigated to
                                                                                                                    // rather than added again. For example, picking a
                                                                                                                    // type A that is displayed focuses A, while picking
                                                                                                                    // an undisplayed B adds B.
                                                                                                                    if (myTypeDependenciesDiagramDescriptor.DisplayedElements.Contains(typeElement))
                                                                                                                    {
                                                                                                                      myTypeDependenciesDiagramDescriptor.Navigate(typeElement);
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                      myTypeDependenciesDiagramDescriptor.AddTypeElements(new []{typeElement});
                                                                                                                    }

                                                                                                                    // The translated output is set to an empty string
                                                                                                                    // after the diagram has been updated.
                                                                                                                    args.Out = String.Empty;
                                                                                                                  }
                                                                                                                });
                  });
    }

    private readonly TypeDependenciesDiagramDescriptor myTypeDependenciesDiagramDescriptor;
  }
}
