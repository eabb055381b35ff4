/*
 * A diagram node for a type element. It adds a source file and a settable set of classification
 * flags to the declared-element node.
 */
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Util;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Resolve;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl
{
	public class TypeElementNode : DeclaredElementDiagramNode, ITypeElementNode
	{
		private TypeElementNodeType myNodeType;
		/// <summary>
		/// Fixed at construction and returned as-is; it is not recomputed from the element.
		/// </summary>
		private readonly IPsiSourceFile myCachedSourceFile;

		public TypeElementNode(ITypeElement typeElement, IPsiSourceFile psiSourceFile)
			: base(typeElement)
		{
			Assertion.AssertNotNull(typeElement, "typeELement");
			myCachedSourceFile = psiSourceFile;
		}

		public ITypeElement TypeElement
		{
			// Null when the element has gone invalid or does not resolve to a type element.
			get { return DeclaredElement as ITypeElement; }
		}

		public virtual TypeElementNodeType NodeType
		{
			get { return myNodeType; }
			// Virtual so subclasses can change what is reported, as ComponentNode does.
			set { myNodeType = value; }
		}

		[CanBeNull]
		public IPsiSourceFile GetPsiSourceFile()
		{
			return myCachedSourceFile;
		}
	}
}
