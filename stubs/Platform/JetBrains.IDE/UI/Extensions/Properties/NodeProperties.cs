// Stand-in for the IDE's front-end helpers (JetBrains.IDE.UI.Extensions.Properties: the properties of a shown list
// or tree node, and the presenter delegate of a list): what the front end tells of one node (selected, expanded,
// double-clicked, its id) and its children. Working data-flow properties.
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.IDE.UI.Extensions.Properties
{
  public delegate List<BeControl> PresentListLine<in T>(Lifetime nodeLifetime, T node, ListNodeProperties properties);

  public class ListNodeProperties
  {
    public ListNodeProperties(Lifetime lifetime)
    {
      Selected = new Property<bool>(lifetime, "Selected", false);
      Signal = new SimpleSignal(lifetime, "DoubleClick");
      Id = new Property<string>(lifetime, "Id");
    }

    public IProperty<bool> Selected { get; }

    /// <summary>Fired on a double-click or Enter on the node.</summary>
    public SimpleSignal Signal { get; }

    public IProperty<string> Id { get; }
  }

  public class TreeNodePropertiesWithChildren<T>
  {
    public TreeNodePropertiesWithChildren(Lifetime lifetime)
    {
      Expanded = new Property<bool>(lifetime, "Expanded", false);
      Children = new ListEvents<T>(lifetime, "Children");
    }

    public IProperty<bool> Expanded { get; }
    public IListEvents<T> Children { get; }
  }
}
