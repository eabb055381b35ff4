/*
 * A yFiles node control for group nodes with a settable background brush, which the constructor
 * sets to blue.
 */
using System.Windows.Media;
using yWorks.yFiles.UI.Drawing;
using yWorks.yFiles.UI.Model;

namespace JetBrains.Diagramming.Wrapper {
  public class GroupNodeControl : NodeControl {
    public SolidColorBrush BackgroundBrush { get; set; }
    public GroupNodeControl(SolidColorBrush backgroundBrush) {
      BackgroundBrush = Brushes.Blue;
    }
  }
}
