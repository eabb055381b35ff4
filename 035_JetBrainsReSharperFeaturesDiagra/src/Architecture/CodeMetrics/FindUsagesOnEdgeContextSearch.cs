/*
 * Context search that offers find-usages for module references selected as diagram edges.
 * IsContextApplicable accepts the context when the selection is present and every item's tag is a
 * graph edge. IsAvailableInternal also requires at least one item that is not a weight-0
 * reference, and every item must be an edge tagged ModulesPathEdge, before it defers to the base
 * class.
 */
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Navigation.Features.FindDependentCode;
using yWorks.Canvas.Model;
using yWorks.yFiles.UI.Model;
using JetBrains.Util;
using System.Linq;


namespace JetBrains.ReSharper.Features.Diagramming.Architecture.CodeMetrics
{
  [ShellFeaturePart]
  public class FindUsagesOnEdgeContextSearch : FindUsagesOfModuleReferenceContextSearch
  {

    public override bool IsContextApplicable(IDataContext dataContext)
    {
      var items = dataContext.GetData(DiagramDescriptorBase.YFilesModelItems);
      if (items == null)
        return false;
      if (items.All(item => item.Tag is IDiagramGraphEdge))
        return true;
      return false;
    }

    protected override bool IsAvailableInternal(IDataContext context)
    {
      var applicability = context.GetData(DiagramDescriptorBase.YFilesModelItems);
      Assertion.AssertNotNull(applicability, "applicability");
      var list = applicability.ToList();
      // The selection is rejected when every item is a reference of weight 0; an empty list also
      // passes All and is rejected. Any item without a reference tag makes the lambda false.
      if (list.All(item =>
      {
        var architectureModuleToModuleReference = item.Tag as IArchitectureModuleToModuleReference;
        if (architectureModuleToModuleReference == null)
          return false;
        return architectureModuleToModuleReference.Weight == 0;
      }))
        return false;
      // A single item that is not an edge tagged ModulesPathEdge makes the search unavailable.
      foreach (var m in list)
      {
        if (!(m is IEdge edge))
          return false;
        if (!(edge.Tag is ModulesPathEdge))
          return false;
      }
      return base.IsAvailableInternal(context);
    }
  }
}
