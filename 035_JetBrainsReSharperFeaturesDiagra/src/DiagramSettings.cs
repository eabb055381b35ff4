using JetBrains.Application.Settings;
using JetBrains.Application.UI.Utils;
using JetBrains.Threading;

namespace JetBrains.ReSharper.Features.Diagramming
{
  /// <summary>
  /// The settings of the diagrams: whether coupling is calculated on the architecture diagram, the
  /// grouping its toolbox uses, and whether a drop on the type diagram moves the type to the folder.
  /// </summary>
  [SettingsKey(typeof(UserInterfaceSettings), "Diagram settings")]
  public class DiagramSettings
  {
    [SettingsEntry(false, "Calculate coupling on the architecture diagram")]
    public bool CouplingCalculationTurnedOn;

    [SettingsEntry(0, "Grouping of the architecture toolbox")]
    public int GroupingIndex;

    [SettingsEntry(false, "Move types to folders on drag and drop")]
    public bool AllowDragNDrop;
  }

  /// <summary>
  /// The kind of thread the diagrams' grouping events run on.
  /// </summary>
  public static class GroupingConstants
  {
    public static readonly Rgc ViewGroup = Rgc.Guarded;
  }
}
