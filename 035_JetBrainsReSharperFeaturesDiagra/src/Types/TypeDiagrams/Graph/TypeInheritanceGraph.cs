/*
 * Inheritance diagram graph that adds, on top of the base graph, a settable current target node,
 * stored without any checks.
 */
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;


namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph
{
  public class TypeInheritanceGraph : DiagramGraphBase
  {
    private IDeclaredElementNode myCurrentTarget;

    public IDeclaredElementNode CurrentTarget
    {
      get { return myCurrentTarget; }
      set { myCurrentTarget = value; }
    }
  }
}
