/*
 * Navigate-from-here provider that adds a "Checkbox Tree" entry when invoked on an architecture
 * diagram. CreateWorkflow yields the entry only if the data context holds yFiles model items and
 * an ArchitectureGraphDescriptor. The entry's action reads both values again from the same data
 * context when it is invoked.
 */
using System.Collections.Generic;
using JetBrains.Application.DataContext;
using JetBrains.ReSharper.Feature.Services.ActionsMenu;
using JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Navigation
{
  public class GotoToolboxProvider : INavigateFromHereProvider

  {
    public IEnumerable<ContextNavigation> CreateWorkflow(IDataContext dataContext)
    {
      if (IsAvailableInternal(dataContext))
      {
        // The ampersand marks the menu access key. The lambda captures dataContext, so the values
        // are read when the item runs, not when it is listed.
        yield return new ContextNavigation("&Checkbox Tree", null, NavigationActionGroup.Blessed,
                                           () => SelectCorrespondingToolboxItems(dataContext));
      }
    }

    /// <summary>
    /// This uses the same two checks as the go-to-implementation suppressor, so both apply to the
    /// same diagram contexts.
    /// </summary>
    private bool IsAvailableInternal(IDataContext dataContext)
    {
      var modelItems = dataContext.GetData(DiagramDescriptorBase.YFilesModelItems);
      if (modelItems == null)
        return false;

      var descriptor = dataContext.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;

      if (descriptor == null)
        return false;
      return true;
    }

    private void SelectCorrespondingToolboxItems(IDataContext dataContext)
    {
      var architectureGraphDescriptor = dataContext.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      // These assertions fail only if the context no longer holds what IsAvailableInternal found
      // when the entry was offered.
      Assertion.AssertNotNull(architectureGraphDescriptor, "architectureGraphDescriptor");

      var modelItems = dataContext.GetData(DiagramDescriptorBase.YFilesModelItems);
      Assertion.AssertNotNull(modelItems, "modelItems");
    }
  }
}
