/*
 * Builds the nodes and edges of a type dependency diagram. CreateAndAddNode chooses a
 * ComponentNode when the IoC service describes the type as a component, and otherwise a
 * TypeElementNode tagged with flags. The node is added to the graph and then returned. The flags
 * come from the type's kind, its modifiers and a name-suffix check, and both of those steps are
 * virtual so subclasses can change the classification. The edge methods only construct
 * TypesRelationEdge objects and do not add them to a graph.
 */
using System;
using System.Linq;
using JetBrains.ReSharper.Psi;
using JetBrains.ProjectModel;
using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Feature.Services.IoC;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl;
using JetBrains.ReSharper.Psi.Impl;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams
{
	[SolutionComponent]
	public class DeclaredElementNodesFactory
	{
		private readonly ISolution mySolution;
		private readonly InversionOfControlService myIocService;

		public DeclaredElementNodesFactory(ISolution solution, InversionOfControlService iocService)
		{
			mySolution = solution;
			myIocService = iocService;
		}

		/// <summary>
		/// Builds an Inheritance edge from the inheritor to its base. This path supplies no
		/// dependency object.
		/// </summary>
		public TypesRelationEdge CreateImmediateInheritanceEdge(
			ITypeElementNode inheritorsNode, ITypeElementNode baseNode)
		{
			var edge = new TypesRelationEdge(inheritorsNode, baseNode,
				TypeElementDependencyType.Inheritance);
			return edge;
		}

		[CanBeNull]
		public TypesRelationEdge CreateTypesRelationEdge(
			ITypeElementNode source, ITypeElementNode target, TypeElementsDependency dependency)
		{
			// The edge's Type is taken from dependency.Type.
			var edge = new TypesRelationEdge(source, target, dependency);

			return edge;
		}

		/// <summary>
		/// The element must be valid, or the assertion fails. A component node uses the first
		/// component description and looks up its own source file, so singleOrDefaultSourceFile is
		/// used only for plain type nodes.
		/// </summary>
		public ITypeElementNode CreateAndAddNode(ITypeElement currentElement,
			IDiagramGraph typesDependenciesGraph, [CanBeNull] IPsiSourceFile singleOrDefaultSourceFile)
		{
			currentElement.AssertIsValid();

			var componentInfos = myIocService.GetComponentInfos(currentElement);
			if (componentInfos.Any())
			{
				var componentNode = new ComponentNode(currentElement, componentInfos.FirstOrDefault());
				typesDependenciesGraph.AddElement(componentNode);
				return componentNode;
			}

			var nodeType = GetTypeElementNodeType(currentElement);
			var typeElementNode = new TypeElementNode(currentElement, singleOrDefaultSourceFile)
			{
				NodeType = nodeType
			};

			typesDependenciesGraph.AddElement(typeElementNode);

			return typeElementNode;
		}

		/// <summary>
		/// Interfaces and structs return right away with a single flag. For other types the flags
		/// accumulate: a type reported as both abstract and sealed receives Util, LogicOwner and
		/// Abstract, because the second check fires as well. For example, an abstract class named
		/// OrderManager becomes Abstract|LogicOwner, and a plain class named Order stays Unknown.
		/// </summary>
		protected virtual TypeElementNodeType GetTypeElementNodeType(ITypeElement currentElement)
		{
			TypeElementNodeType typeElementNodeType = TypeElementNodeType.Unknown;
			if (currentElement is IInterface)
			{
				typeElementNodeType |= TypeElementNodeType.Interface;
				return typeElementNodeType;
			}

			if (currentElement is IStruct)
			{
				typeElementNodeType |= TypeElementNodeType.Struct;
				return typeElementNodeType;
			}

			var modifierOwner = currentElement as IModifiersOwner;
			if (modifierOwner != null)
			{
				if (modifierOwner.IsAbstract && modifierOwner.IsSealed)
				{
					typeElementNodeType |= TypeElementNodeType.Util | TypeElementNodeType.LogicOwner;
				}

				if (modifierOwner.IsAbstract)
				{
					typeElementNodeType |= TypeElementNodeType.Abstract;
				}
			}

            if (IsLogicOwnerByNameConvention(currentElement))
            {
                typeElementNodeType |= TypeElementNodeType.LogicOwner;
            }

			return typeElementNodeType;
		}

        /// <summary>
        /// Suffix matching ignores case, so "userservice" matches. "ServiceHost" does not match,
        /// because only the end of the name is checked.
        /// </summary>
        protected virtual bool IsLogicOwnerByNameConvention(ITypeElement currentElement)
        {
            string name = currentElement.ShortName;
            if (name.EndsWith("Provider", StringComparison.InvariantCultureIgnoreCase) ||
                name.EndsWith("Controller", StringComparison.InvariantCultureIgnoreCase) ||
                name.EndsWith("Service", StringComparison.InvariantCultureIgnoreCase) ||
                name.EndsWith("Broker", StringComparison.InvariantCultureIgnoreCase) ||
                name.EndsWith("Manager", StringComparison.InvariantCultureIgnoreCase) ||
                name.EndsWith("Initializer", StringComparison.InvariantCultureIgnoreCase) ||
                name.EndsWith("Descriptor", StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }
	}
}
