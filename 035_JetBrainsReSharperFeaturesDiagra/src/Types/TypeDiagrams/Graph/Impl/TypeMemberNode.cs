/*
 * A diagram node for a type member. TypeMember re-resolves the wrapped element and returns null
 * once it is invalid.
 */
using JetBrains.Util;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl
{
	public class TypeMemberNode : DeclaredElementDiagramNode, ITypeMemberNode
	{
		public TypeMemberNode(ITypeMember typeMember) : base(typeMember)
		{
			Assertion.AssertNotNull(typeMember, "typeMember");
		}

		public ITypeMember TypeMember
		{
			get { return DeclaredElement as ITypeMember; }
		}
	}
}
