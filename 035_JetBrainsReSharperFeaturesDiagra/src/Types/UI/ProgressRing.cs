using System.Windows.Controls;

namespace JetBrains.ReSharper.Features.Diagramming.Types.UI
{
  /// <summary>
  /// The ring shown while the diagram is laid out; its style (from the data templates) draws it.
  /// </summary>
  public class ProgressRing : Control
  {
    public bool IsLarge { get; set; }
    public bool IsActive { get; set; }
  }
}
