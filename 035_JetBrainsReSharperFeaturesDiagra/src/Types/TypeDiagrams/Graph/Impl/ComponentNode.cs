/*
 * A type element node for a type that the IoC service describes as a component. It keeps the
 * component description and its type, and always reports the LogicOwner flag.
 */
using JetBrains.ReSharper.Feature.Services.IoC;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl
{
	public class ComponentNode : TypeElementNode, IComponentNode
	{
		private readonly IComponentDescription myDescription;
		private readonly IoCType myComponentType;

		/// <summary>
		/// The source file comes from the type element itself, not from a caller-supplied file.
		/// </summary>
		public ComponentNode(ITypeElement typeElement, IComponentDescription description)
			: base(typeElement, typeElement.GetSingleOrDefaultSourceFile())
		{
			myDescription = description;
			myComponentType = description.Type;
		}

		public IoCType ComponentType
		{
			get { return myComponentType; }
		}

		public IComponentDescription Description
		{
			get { return myDescription; }
		}

		/// <summary>
		/// LogicOwner is ORed in when the flags are read, so it survives whatever value is assigned
		/// to NodeType.
		/// </summary>
		public override TypeElementNodeType NodeType
		{
			get { return base.NodeType | TypeElementNodeType.LogicOwner; }
		}
	}
}
