/*
 * Code-behind for a WPF user control whose content is declared in its XAML. The constructor only
 * loads that markup.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using JetBrains.DataFlow;
using yWorks.Canvas.Geometry;
using yWorks.Canvas.Geometry.Structs;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;

namespace JetBrains.Diagramming.Wrapper.UI {
  /// <summary>
  /// Interaction logic for GraphControlWindowBase.xaml
  /// </summary>
  public partial class GraphControlWindowBase : UserControl {
    public GraphControlWindowBase()
    {
      // Builds the XAML-declared children; they are not usable before this call.
      InitializeComponent();
    }
  }
}
