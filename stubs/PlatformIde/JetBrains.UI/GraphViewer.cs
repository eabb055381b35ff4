// Stand-in for the IDE platform's diagram viewer (JetBrains.UI.Diagramming.API.IGraphViewer): makes the WPF control
// that shows a diagram graph. Interface only.
using System.Windows.Controls;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Lifetimes;

namespace JetBrains.UI.Diagramming.API
{
  public interface IGraphViewer
  {
    Control GetDiagramControl(string name, IDiagramGraph graph, Lifetime lifetime);
  }
}
