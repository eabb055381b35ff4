/*
 * Context search for go-to-implementation that is never available. IsContextApplicable returns
 * true only when the data context holds yFiles model items and a diagram descriptor that is an
 * ArchitectureGraphDescriptor. IsAvailableInternal always returns false, so in those diagram
 * contexts this search claims the context but offers no action.
 */
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.DataContext;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Navigation
{
  [ZoneMarker(typeof(IUIInteractiveZone))]
  [ShellFeaturePart]
  public class GotoImplementationSuppressor : ImplementationContextSearch
  {
    protected override bool IsAvailableInternal(IDataContext context)
    {
      return false;
    }

    public override bool IsContextApplicable(IDataContext dataContext)
    {
      var modelItems = dataContext.GetData(DiagramDescriptorBase.YFilesModelItems);
      if (modelItems == null)
        return false;

      var descriptor = dataContext.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;

      if (descriptor == null)
        return false;
      return true;
    }
  }
}
