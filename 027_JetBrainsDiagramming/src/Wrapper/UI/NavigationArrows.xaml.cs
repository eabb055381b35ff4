using System.Windows.Controls;

namespace JetBrains.Diagramming.Wrapper.UI {
  /// <summary>
  /// Interaction logic for NavigationArrows.xaml
  /// </summary>
  public partial class NavigationArrows : UserControl {
    public NavigationArrows() {
      InitializeComponent();
    }
  }
}
