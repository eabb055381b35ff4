/*
 * Find-usages context search for diagram selections of nodes. IsContextApplicable claims the
 * context when the selection data is present and all items are nodes, which includes an empty
 * selection. IsAvailableInternal asserts that the data exists and then always returns false, so
 * this search is never available.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.Environment.RunsProducts;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ReSharper.Features.Navigation.Features.FindUsages;
using yWorks.Canvas.Model;
using yWorks.yFiles.UI.Model;
using JetBrains.Application.Threading;
using JetBrains.TextControl.TextControlsManagement;
using JetBrains.Util;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Application;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.CodeMetrics
{
  [ShellFeaturePart]
  public class FindUsagesOnNodesContextSearch : FindUsagesProjectModelElementsContextSearch
  {
    public FindUsagesOnNodesContextSearch(
      Lifetime lifetime,
      TextControlManager textControlManager,
      IShellLocks locks,
      ProductConfigurations configurations) :
      base(lifetime, textControlManager, locks, configurations)
    {
    }

    public override bool IsContextApplicable(IDataContext dataContext)
    {
      var items = dataContext.GetData(DiagramDescriptorBase.YFilesModelItems);
      if (items == null)
        return false;
      if (items.All(item => item is INode))
        return true;
      return false;
    }

    protected override bool IsAvailableInternal(IDataContext context)
    {
      var applicability = context.GetData(DiagramDescriptorBase.YFilesModelItems);
      Assertion.AssertNotNull(applicability, "applicability");
      // Returns false for any selection, so the base class availability check is never consulted.
      return false;
    }
  }
}
