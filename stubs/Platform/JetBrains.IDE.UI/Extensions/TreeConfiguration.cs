// Stand-in for the IDE's front-end helpers (JetBrains.IDE.UI.Extensions.TreeConfiguration, BeTreeConfiguration): how a
// list or tree is shown (selection, borders, context menu). Plain: it keeps what it is given.
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.IDE.UI.Extensions
{
  public class TreeConfiguration
  {
    public TreeConfiguration()
    {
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

    public BeTreeSelection Selection { get; set; }
    public bool ShowRoot { get; set; }
    public BeShowBorders Borders { get; set; }
    public BeBackendContextMenu ContextMenu { get; set; }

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
}
