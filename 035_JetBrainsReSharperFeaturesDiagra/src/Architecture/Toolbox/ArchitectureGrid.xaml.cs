/*
 * WPF user control code-behind; the constructor loads the layout declared in XAML.
 */
using System.Windows.Controls;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Toolbox
{
  public partial class ArchitectureGrid : UserControl
  {
    public ArchitectureGrid()
    {
      InitializeComponent();
    }
  }
}
