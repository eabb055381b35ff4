/*
 * Provides a type-search popup for the type dependency diagram, built on GotoTypeController.
 * Describe shows each found occurrence as a menu item and colours it green when its type is
 * already displayed in the diagram. ExecuteItem handles the chosen item: it navigates to a type
 * already in the diagram and adds any other type to it. Both methods assert that the occurrence is
 * a DeclaredElementOccurrence of an ITypeElement. Both read the same DisplayedElements collection,
 * so green items are exactly those that are navigated to rather than added.
 */
using System;
using System.Drawing;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Controls.FileSystem.LookupAndGoto.Providers;
using JetBrains.Application.UI.Controls.JetPopupMenu.Detail;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Utils;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Navigation.Goto.Controllers;
using JetBrains.ReSharper.Feature.Services.Navigation.Goto.PresentationHints.Manager;
using JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI;
using JetBrains.ReSharper.Feature.Services.Navigation.InfoManagers;
using JetBrains.ReSharper.Psi;
using JetBrains.Application.Threading;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.Util;
using JetBrains.ReSharper.Feature.Services.Features.BuiltInFeatures;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  internal class AddOrNavigateDeclaredElementController : GotoTypeController
  {
    /// <summary>
    /// The diagram that is checked for displayed types and that receives navigation or new types.
    /// It is required to be non-null.
    /// </summary>
    private readonly TypeDependenciesDiagramDescriptor myTypeDependenciesDiagramDescriptor;

    /// <summary>
    /// Passes "type" and false to the base controller along with the solution, library setting,
    /// locks and popup context.
    /// </summary>
    public AddOrNavigateDeclaredElementController(
      [NotNull] TypeDependenciesDiagramDescriptor typeDependenciesDiagramDescriptor, Lifetime lifetime,
      ISolution solution,
      LibrariesFlag librariesFlag, IShellLocks locks, IMainWindowPopupWindowContext mainWindowPopupWindowContext)
      : base(lifetime, solution, librariesFlag, "type", locks, mainWindowPopupWindowContext, false)
    {
      myTypeDependenciesDiagramDescriptor = typeDependenciesDiagramDescriptor;
    }

    protected override bool ExecuteItem(JetPopupMenuItem item, ISignal<bool> closeBeforeExecute)
    {
      // The menu item's Tag is the occurrence that Describe stored when it created the item.
      var occurrence = item.Tag as DeclaredElementOccurrence;
      Assertion.AssertNotNull(occurrence, "Should be declaredelementOccurrence");
      var typeElement = occurrence.GetDeclaredElement() as ITypeElement;
      Assertion.AssertNotNull(typeElement, "Got not-typeElement from the TypeCHooser");

      // Adding a type that is already displayed is avoided. Such a type is navigated to instead.
      if (myTypeDependenciesDiagramDescriptor.DisplayedElements.Contains(typeElement))
        myTypeDependenciesDiagramDescriptor.Navigate(typeElement);
      else
        myTypeDependenciesDiagramDescriptor.AddTypeElements(new[] {typeElement});
      // Returning true reports the item as handled.
      return true;
    }

    protected override JetPopupMenuItem Describe(IOccurrence occurrence, MatchingInfo matchingInfo)
    {
      var descriptor = OccurrencePresentationManager.Instance.DescribeOccurrenceWithMatchingChars(occurrence,
        GetPresentationOptions(), matchingInfo);

      var declaredElementOccurrence = occurrence as DeclaredElementOccurrence;
      Assertion.AssertNotNull(declaredElementOccurrence, "Should be declaredelementOccurrence");
      var typeElement = declaredElementOccurrence.GetDeclaredElement() as ITypeElement;
      Assertion.AssertNotNull(typeElement, "Got not-typeElement from the TypeCHooser");

      // Marks already-displayed types so the user can tell that choosing them will navigate rather
      // than add.
      if (myTypeDependenciesDiagramDescriptor.DisplayedElements.Contains(typeElement))
        descriptor.Text.SetForeColor(Color.Green);
      return new JetPopupMenuItem(occurrence, descriptor);
    }
  }
}
