// Stand-in for the IDE's table of nodes for the front end (JetBrains.IDE.UI.Extensions: TreeConfiguration,
// SortKey, GetBeList, BeTreeGridDataRuleProvider, DefaultDataRules): a list shown as rows of cells, sorted by a
// column, with a context menu and the data rules of the selected rows. Plain: the rows are read from the list as it
// is now, sorted by the configured column's comparer; the throttling event is kept, not used.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Application.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.IDE.UI.Extensions
{
  public enum OrderBy
  {
    Ascending,
    Descending
  }

  public struct SortKey
  {
    public SortKey(int column, OrderBy order)
    {
      Column = column;
      Order = order;
    }

    public int Column { get; }
    public OrderBy Order { get; }
  }

  public class TreeConfiguration
  {
    public TreeConfiguration((string Header, BeUnitSize Size, BeAlignment Alignment)[] columns, BeTreeSelection selection)
    {
      Columns = columns;
      Selection = selection;
    }

    public (string Header, BeUnitSize Size, BeAlignment Alignment)[] Columns { get; }
    public BeTreeSelection Selection { get; }
    public Func<Lifetime, FreeThreadedGroupingEvent> ThrottlingEvent { get; private set; }
    public object Comparers { get; private set; }
    public SortKey? SortKey { get; private set; }
    public ActionGroupHost ActionHost { get; private set; }
    public string ContextMenuActionId { get; private set; }
    public string DefaultActionId { get; private set; }

    /// <summary>The comparers are those of the first columns, in order.</summary>
    public TreeConfiguration EnableThrottlingAndSorting<T>(Func<Lifetime, FreeThreadedGroupingEvent> throttlingEvent, Comparer<T>[] comparers, SortKey sortKey)
    {
      ThrottlingEvent = throttlingEvent;
      Comparers = comparers;
      SortKey = sortKey;
      return this;
    }

    public TreeConfiguration WithContextMenu(ActionGroupHost actionHost, string contextMenuActionId, string defaultActionId)
    {
      ActionHost = actionHost;
      ContextMenuActionId = contextMenuActionId;
      DefaultActionId = defaultActionId;
      return this;
    }
  }

  /// <summary>What the grid keeps of a node besides its cells.</summary>
  public class BeTreeNodeProperties
  {
  }

  public static class DefaultDataRules
  {
    public static IDataRule CreateDataRule<T>(DataConstant<T> key, T value) where T : class => new DataRule<T>(key.ToString(), key, context => value);
  }

  public abstract class BeTreeGridDataRuleProvider<T>
  {
    public abstract IEnumerable<IDataRule> GetDataRules(IEnumerable<T> nodes);
  }

  public class BeList<T> : BeTreeGrid
  {
    private readonly IListEvents<T> myList;
    private readonly Lifetime myLifetime;
    private readonly Func<Lifetime, T, BeTreeNodeProperties, List<BeControl>> myCells;
    private readonly List<(Lifetime Lifetime, BeControlsDataRuleProvider Root, BeTreeGridDataRuleProvider<T> Provider)> myDataRules =
      new List<(Lifetime, BeControlsDataRuleProvider, BeTreeGridDataRuleProvider<T>)>();
    private T[] mySelection = new T[0];

    public BeList(IListEvents<T> list, Lifetime lifetime, Func<Lifetime, T, BeTreeNodeProperties, List<BeControl>> cells, TreeConfiguration configuration)
    {
      myList = list;
      myLifetime = lifetime;
      myCells = cells;
      Configuration = configuration;
    }

    public TreeConfiguration Configuration { get; }

    public IReadOnlyList<T> SortedNodes
    {
      get
      {
        var nodes = myList.ToArray();
        if (!(Configuration.SortKey is SortKey key) || !(Configuration.Comparers is Comparer<T>[] comparers) || key.Column >= comparers.Length)
          return nodes;
        return (key.Order == OrderBy.Descending
          ? nodes.OrderByDescending(node => node, comparers[key.Column])
          : nodes.OrderBy(node => node, comparers[key.Column])).ToArray();
      }
    }

    public override IReadOnlyList<object> Nodes => SortedNodes.Cast<object>().ToArray();

    public override IReadOnlyList<IReadOnlyList<BeControl>> Rows =>
      SortedNodes.Select(node => (IReadOnlyList<BeControl>) myCells(myLifetime, node, new BeTreeNodeProperties())).ToArray();

    public override void SelectRows(params int[] indices)
    {
      var nodes = SortedNodes;
      mySelection = indices.Select(index => nodes[index]).ToArray();
    }

    public void RegisterDataRulesProvider(Lifetime lifetime, BeControlsDataRuleProvider root, BeTreeGridDataRuleProvider<T> provider) =>
      myDataRules.Add((lifetime, root, provider));

    public override IDataContext CreateDataContext()
    {
      var live = myDataRules.Where(rules => rules.Lifetime.IsAlive).ToArray();
      return new RulesDataContext(live.SelectMany(rules => rules.Provider.GetDataRules(mySelection)), live.FirstOrDefault().Root?.Components);
    }
  }

  public static class BeListEx
  {
    public static BeList<T> GetBeList<T>(this IListEvents<T> list, Lifetime lifetime,
      Func<Lifetime, T, BeTreeNodeProperties, List<BeControl>> cells, TreeConfiguration configuration) =>
      new BeList<T>(list, lifetime, cells, configuration);
  }
}
