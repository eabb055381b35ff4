/*
 * Describes the occurrence tree for textual rename changes. It sets the title, makes root nodes
 * collapsible and turns off quick search. The model it exposes is the model of the first
 * occurrence section. UpdateChanges is how results arrive: it replaces the results with the given
 * rename markers and then requests a soft-clear update.
 */
using JetBrains.Application.UI.BindableLinq;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.TreeModels.Impl;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.IDE.TreeBrowser;
using JetBrains.ReSharper.Daemon.Impl.FixingRequestCache;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.Tree;
using JetBrains.ReSharper.Feature.Services.Tree.SectionsManagement;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve;
using JetBrains.ReSharper.Refactorings.Rename.Fixes;
using JetBrains.ReSharper.Refactorings.Rename.WorkflowPages.Impl;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.TreeBrowser;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.TextControl;
using JetBrains.Util;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.TextControl.DocumentMarkup;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public class TextualChangesDescriptor : OccurrenceBrowserDescriptor
  {
    public TextualChangesDescriptor(ISolution solution) : base(solution)
    {
      Title.Value = "Renaming elements ";
      RootNodesCollapsable = true;
    }

    public override bool QuickSearchSupported
    {
      get
      {
        return false;
      }
    }

    public override TreeModel Model
    {
      get
      {
        // FirstOrDefault returns null when OccurrenceSections is empty, so callers must handle a
        // missing model.
        return (from section in OccurrenceSections
                select section.Model).FirstOrDefault();
      }
    }

    public void UpdateChanges(List<TextOccurrenceRenameMarker> textOccurrences)
    {
      // Cast runs on the list directly, so a null list throws here. The markers keep their list
      // order and remain the same objects the caller holds.
      SetResults((textOccurrences.Cast<IOccurrence>()).AsIList(),null, true);
      // The update is requested only after SetResults, so it works on the new set of markers.
      RequestUpdate(UpdateKind.SoftClear, true, null);
    }
  }
}
