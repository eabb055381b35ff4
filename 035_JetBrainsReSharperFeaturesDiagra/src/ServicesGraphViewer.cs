/*
 * Shows a diagram graph in a tool window: the platform graph viewer builds the control and the
 * hierarchy window registrar displays it.
 */
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Features.Inspections;
using JetBrains.ReSharper.Resources.Resources.Icons;
using JetBrains.ProjectModel;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.UI.Diagramming.API;

namespace JetBrains.ReSharper.Features.Diagramming
{
  /// <summary>
  /// Solution component limited to interactive UI zones; it keeps the viewer and registrar received
  /// in its constructor for later calls.
  /// </summary>
  [SolutionComponent]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class ServicesGraphViewer : ServicesGraphViewerDefault
  {
    private readonly IGraphViewer myPlatformViewer;
    private readonly HierarchyWindowRegistrar myHierarchyWindowRegistrar;

    public ServicesGraphViewer(IGraphViewer platformViewer, HierarchyWindowRegistrar hierarchyWindowRegistrar)
    {
      myPlatformViewer = platformViewer;
      myHierarchyWindowRegistrar = hierarchyWindowRegistrar;
    }

    public override void ShowDiagramInToolwindow(string name, IDiagramGraph graph, Lifetime lifetime)
    {
      var control = myPlatformViewer.GetDiagramControl(name, graph, lifetime);
      // The control is cast to EitherControl and shown under name with the AnalyzeReferences icon
      // and an empty callback.
      myHierarchyWindowRegistrar.Show(((EitherControl) control), name, PsiFeaturesUnsortedThemedIcons.AnalyzeReferences.Id, () => {});
    }
  }
}
