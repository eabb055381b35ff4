/*
 * A single grouping rule: maps an element to its parent group node, or null if it has none.
 */
using JetBrains.Application.UI.Diagramming.API;

namespace JetBrains.Diagramming.DiagramsAPI.GraphGrouping {
  public interface IGraphGrouping {
    IDiagramGroupNode GetParentNode(IDiagramGraphElement node, IDiagramGraph graph);
  }
}
