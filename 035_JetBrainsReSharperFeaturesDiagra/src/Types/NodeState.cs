using JetBrains.Application.UI.Diagramming.API;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  /// <summary>
  /// How a type node is drawn: normally, stressed (hovered or selected), or dimmed.
  /// </summary>
  public enum NodeState
  {
    Regular,
    Highlighted,
    Faded
  }

  /// <summary>
  /// The tag of a node the user can close on the diagram.
  /// </summary>
  public interface IClosableNode
  {
  }

  /// <summary>
  /// The tag of a group node on the diagram (a project folder, a namespace, an assembly).
  /// </summary>
  public interface IGroupNodeWrapper
  {
  }
}
