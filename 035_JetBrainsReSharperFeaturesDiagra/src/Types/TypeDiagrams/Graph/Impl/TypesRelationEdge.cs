/*
 * An edge between two type element nodes that carries a dependency type and, when built from one,
 * the dependency itself. Source and Target are exposed both as typed nodes and through
 * IDiagramGraphEdge. Validity is delegated to the dependency and cannot be set from outside.
 * Equality and hashing use the source, target and type, not the dependency object. The
 * constructors are marked obsolete so that code goes through DeclaredElementNodesFactory.
 */
using System.IO;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.DiagramsAPI;
using JetBrains.Diagramming.DiagramsAPI.Graph;
using JetBrains.ReSharper.Diagrams.Presentation;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Features.Diagramming.Types;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl
{
	
	public class TypesRelationEdge : ITypesRelationEdge
	{
		/// <summary>
		/// The only mutable field; diagram code sets Kind after construction.
		/// </summary>
		private ElementKind myKind;
		private readonly ITypeElementNode mySource;
		private readonly ITypeElementNode myTarget;
		private readonly TypeElementDependencyType myType;
		private readonly TypeElementsDependency myDependency;

		/// <summary>
		/// Copies the dependency's Type, so Type always agrees with Dependency on this path.
		/// </summary>
		[System.Obsolete("Don't use directly")]
		internal TypesRelationEdge(ITypeElementNode source, ITypeElementNode target,
			TypeElementsDependency dependency)
		{
			mySource = source;
			myTarget = target;
			myType = dependency.Type;
			myDependency = dependency;
		}

		/// <summary>
		/// Leaves myDependency unset, so Dependency returns null for edges built this way.
		/// </summary>
		[System.Obsolete("Don't use directly")]
		internal TypesRelationEdge(ITypeElementNode source, ITypeElementNode target, 
			TypeElementDependencyType type)
		{
			mySource = source;
			myTarget = target;
			myType = type;
		}
		/// <summary>
		/// The same text is returned for every edge, whatever its type.
		/// </summary>
		public string Name
		{
			get { return "Immediate Inheritance"; }
		}

		public bool IsValid
		{
			get { return Dependency.IsValid(); }
			// Writes are rejected because validity is fully derived from the dependency.
			set { throw new System.InvalidOperationException(
				"Cannot set invalid state of the typesrelatedEdge externally. TypeRelationEdge validity is fullly depends on its dependency." ); }
		}

		public ElementKind Kind
		{
			get { return myKind; }
			set { myKind = value; }
		}

		#region Invariant.

		/// <summary>
		/// The untyped IDiagramGraphEdge view returns the same nodes as the typed Source and Target
		/// properties.
		/// </summary>
		IDiagramGraphNode IDiagramGraphEdge.Source
		{
			get { return mySource; }
		}

		public ITypeElementNode Target
		{
			get { return myTarget; }
		}

		#endregion Invariant
		
		/// <summary>
		/// Writes only the type in brackets, for example "[Inheritance]".
		/// </summary>
		public void Dump(TextWriter writer)
		{
			writer.WriteLine("[{0}]", myType);
		}

		public ITypeElementNode Source
		{
			get { return mySource; }
		}

		IDiagramGraphNode IDiagramGraphEdge.Target
		{
			get { return myTarget; }
		}

		public TypeElementDependencyType Type
		{
			get { return myType; }
		}

		public TypeElementsDependency Dependency
		{
			get { return myDependency; }
		}

		#region Equals/GetHashCode

		/// <summary>
		/// Two edges with the same endpoints and type are equal even when their dependency objects
		/// differ.
		/// </summary>
		protected bool Equals(TypesRelationEdge other)
		{
			return Equals(mySource, other.mySource) && Equals(myTarget, other.myTarget) 
					&& Equals(myType, other.myType);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != this.GetType()) return false;
			return Equals((TypesRelationEdge) obj);
		}

		/// <summary>
		/// The values are combined with the multiplier 397, and unchecked lets overflow wrap. For
		/// example, hashes 1, 2 and 3 give (1*397)^2 = 399, then 399*397 = 158403, and 158403^3 =
		/// 158400.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = (mySource != null ? mySource.GetHashCode() : 0);
				hashCode = (hashCode*397) ^ (myTarget != null ? myTarget.GetHashCode() : 0);
				hashCode = (hashCode*397) ^ (myType != null ? myType.GetHashCode() : 0);
				return hashCode;
			}
		}
	
		#endregion
	}
}
