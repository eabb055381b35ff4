// Stand-in for the IDE's context navigation (JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation
// .ContextNavigationProviderBase): one item of the "Navigate To" menu, which runs the searches of its kind that apply
// in the data context. Plain: the menu that asks the provider is not rebuilt.
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.Application.DataContext;

namespace JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation
{
  public abstract class ContextNavigationProviderBase<TSearch> where TSearch : class
  {
    protected ContextNavigationProviderBase(IFeaturePartsContainer manager)
    {
    }

    protected abstract NavigationActionGroup ActionGroup { get; }

    protected abstract string GetActionId(IDataContext dataContext);

    protected abstract string GetNavigationMenuTitle(IDataContext dataContext);

    protected abstract void Execute(IDataContext dataContext, IEnumerable<TSearch> searches, INavigationExecutionHost host);
  }
}
