using System.Collections.Generic;
using System.Linq;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation;
using JetBrains.DotTrace.Ide.Core.Common.Navigation.ToSnapshot;

namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents.Navigation
{
  [ContextNavigationProvider]
  public class NavigateToSnapshotProvider : ContextNavigationProviderBase<ISnapshotContextSearch>
  {
    public NavigateToSnapshotProvider(IFeaturePartsContainer manager)
      : base(manager)
    {
    }

    protected override NavigationActionGroup ActionGroup => NavigationActionGroup.Other;

    protected override string GetActionId(IDataContext dataContext)
    {
      return "LocateInSnapshot";
    }

    protected override string GetNavigationMenuTitle(IDataContext dataContext)
    {
      return "Show in Performance Snapshot";
    }

    protected override void Execute(IDataContext dataContext, IEnumerable<ISnapshotContextSearch> searches, INavigationExecutionHost host)
    {
      // Only the first search runs and any others are ignored; an empty sequence gives null, so
      // nothing happens.
      searches.FirstOrDefault()?.Execute(dataContext);
    }
  }
}
