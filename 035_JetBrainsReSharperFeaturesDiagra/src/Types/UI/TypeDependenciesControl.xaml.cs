using System.Windows.Controls;

namespace JetBrains.ReSharper.Features.Diagramming.Types.UI
{
  /// <summary>
  /// The view of a type dependency diagram: a toolbar row with the type chooser's frame, the graph
  /// control, and a canvas over it for the busy indicator; it keeps the layout chosen.
  /// </summary>
  public partial class TypeDependenciesControl : UserControl
  {
    public TypeDependenciesControl(TypeDependenciesDiagramWrapper wrapper)
    {
      Wrapper = wrapper;
      InitializeComponent();
    }

    public TypeDependenciesDiagramWrapper Wrapper { get; }

    public Layouting CurrentLayouting { get; set; }
  }
}
