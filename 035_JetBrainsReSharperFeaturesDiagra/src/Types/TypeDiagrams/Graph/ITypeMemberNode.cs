/*
 * Defines a declared-element diagram graph node that also exposes a type member.
 */
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph
{
  public interface ITypeMemberNode : IDeclaredElementNode, IDiagramGraphNode
  {
    ITypeMember TypeMember { get; }
  }
}
