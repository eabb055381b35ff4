// Stand-in for the IDE's front-end helpers for lists and trees (JetBrains.IDE.UI.Extensions: TreeConfiguration,
// BeTreeConfiguration, SortKey, BeList, BeTreeGridDataRuleProvider): how a list or tree is shown (columns, selection,
// borders, context menu, sorting) and a list shown as rows of cells with the data rules of the selected rows. Plain:
// the configuration keeps what it is given; a list's rows are read from the list as it is now, sorted by the
// configured column's comparer; the throttling event is kept, not used.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Application.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.IDE.UI.Extensions
{
  /// <summary>The column a list is sorted by, and the direction.</summary>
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
    public TreeConfiguration()
    {
    }

    public TreeConfiguration((string Header, BeUnitSize Size, BeAlignment Alignment)[] columns, BeTreeSelection selection)
    {
      Columns = columns;
      Selection = selection;
    }

    public TreeConfiguration(BeTreeSelection selection, ChildOffsetSize childOffset, bool showRoot, BeShowBorders borders, bool isSearchable,
      bool isEditable, BeBackendContextMenu contextMenu)
    {
      Selection = selection;
      ShowRoot = showRoot;
      Borders = borders;
      ContextMenu = contextMenu;
    }

    public TreeConfiguration(bool multipleSelection, bool showRoot, bool isSearchable, bool showBorders, bool isEditable, bool isStriped,
      BeBackendContextMenu contextMenu)
    {
      Selection = multipleSelection ? BeTreeSelection.Multiple : BeTreeSelection.Single;
      ShowRoot = showRoot;
      Borders = showBorders ? BeShowBorders.Default : BeShowBorders.Bottom;
      ContextMenu = contextMenu;
    }

    public (string Header, BeUnitSize Size, BeAlignment Alignment)[] Columns { get; }
    public BeTreeSelection Selection { get; set; }
    public bool ShowRoot { get; set; }
    public BeShowBorders Borders { get; set; }
    public BeBackendContextMenu ContextMenu { get; set; }
    public string DefaultActionId { get; private set; }
    public Func<Lifetime, FreeThreadedGroupingEvent> ThrottlingEvent { get; private set; }
    public object Comparers { get; private set; }
    public SortKey? SortKey { get; private set; }

    /// <summary>The comparers are those of the first columns, in order.</summary>
    public TreeConfiguration EnableThrottlingAndSorting<T>(Func<Lifetime, FreeThreadedGroupingEvent> throttlingEvent, Comparer<T>[] comparers, SortKey sortKey)
    {
      ThrottlingEvent = throttlingEvent;
      Comparers = comparers;
      SortKey = sortKey;
      return this;
    }

    /// <summary>This configuration, with the context menu of the action group and the action a double-click runs.</summary>
    public TreeConfiguration WithContextMenu(ActionGroupHost actionHost, string contextMenuActionId, string defaultActionId)
    {
      ContextMenu = new BeBackendContextMenu(contextMenuActionId);
      DefaultActionId = defaultActionId;
      return this;
    }

    /// <summary>This configuration, with the context menu of the action group the host sent.</summary>
    public TreeConfiguration WithContextMenu(JetBrains.ReSharper.Host.Features.Actions.RiderActionGroupHost actionGroupHost, string actionGroupId,
      object dataRules)
    {
      ContextMenu = new BeBackendContextMenu(actionGroupId);
      return this;
    }
  }

  public class BeTreeConfiguration
  {
    public BeTreeConfiguration(TreeConfiguration configuration, bool isLazy)
    {
      Configuration = configuration;
      IsLazy = isLazy;
    }

    public TreeConfiguration Configuration { get; }
    public bool IsLazy { get; }
  }

  public abstract class BeTreeGridDataRuleProvider<T>
  {
    public abstract IEnumerable<IDataRule> GetDataRules(IEnumerable<T> nodes);
  }

  /// <summary>A list of the items, each shown by the presenter as the front end shows it (GetBeList).</summary>
  public class BeList<T> : BeTreeGrid
  {
    private readonly IListEvents<T> myList;
    private readonly List<(Lifetime Lifetime, BeControlsDataRuleProvider Root, BeTreeGridDataRuleProvider<T> Provider)> myDataRules =
      new List<(Lifetime, BeControlsDataRuleProvider, BeTreeGridDataRuleProvider<T>)>();

    public BeList(IListEvents<T> list, PresentListLine<T> presenter, TreeConfiguration configuration, string id)
      : base(id, configuration, (nodeLifetime, node) => Present(presenter, nodeLifetime, (T) node))
    {
      myList = list;
      Content.Value = list;
    }

    public new TreeConfiguration Configuration => (TreeConfiguration) base.Configuration;

    public override IReadOnlyList<object> Nodes
    {
      get
      {
        var nodes = myList.ToArray();
        if (!(Configuration.SortKey is SortKey key) || !(Configuration.Comparers is Comparer<T>[] comparers) || key.Column >= comparers.Length)
          return nodes.Cast<object>().ToArray();
        return (key.Order == OrderBy.Descending
          ? nodes.OrderByDescending(node => node, comparers[key.Column])
          : nodes.OrderBy(node => node, comparers[key.Column])).Cast<object>().ToArray();
      }
    }

    public void RegisterDataRulesProvider(Lifetime lifetime, BeControlsDataRuleProvider root, BeTreeGridDataRuleProvider<T> provider) =>
      myDataRules.Add((lifetime, root, provider));

    public override IDataContext CreateDataContext()
    {
      var live = myDataRules.Where(rules => rules.Lifetime.IsAlive).ToArray();
      var selection = SelectedNodes.Cast<T>().ToArray();
      return new RulesDataContext(live.SelectMany(rules => rules.Provider.GetDataRules(selection)), live.FirstOrDefault().Root?.Components);
    }

    private static BeTreeNode Present(PresentListLine<T> presenter, Lifetime nodeLifetime, T node)
    {
      var properties = new ListNodeProperties(nodeLifetime);
      return new BeTreeNode(node, presenter(nodeLifetime, node, properties), properties, null);
    }
  }
}
