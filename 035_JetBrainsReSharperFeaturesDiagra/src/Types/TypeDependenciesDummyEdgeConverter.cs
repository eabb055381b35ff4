/*
 * Decides which edge stands in for folded master edges in a yFiles folded graph. AddDummyEdge
 * reuses the first virtual edge the callback reports and otherwise falls back to the overridable
 * AddFirstSeparateEdge. The appearance and style overrides pass straight to the base converter,
 * and CreateEdgeStyle logs before delegating.
 */
using System.Collections.Generic;
using JetBrains.Util.Logging;
using yWorks.yFiles.UI.Drawing;
using yWorks.yFiles.UI.Model;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
	public class TypeDependenciesDummyEdgeConverter : DummyEdgeConverter
	{
		public override IEdge AddDummyEdge(IDummyEdgeCallback callback, IFoldedGraph foldedGraph,
			IEdge masterEdge, INode localSourceNode, bool sourceDummy, INode localTargetNode,
			bool targetDummy)
		{
			// The using block disposes the enumerator. MoveNext is called once, so only the first
			// virtual edge found is ever considered.
			using (IEnumerator<IEdge> enumerator = callback.FindVirtualEdges(false).GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					// The first virtual edge found is reused instead of adding another edge.
					return callback.AddToDummyEdge(enumerator.Current);
				}
				return AddFirstSeparateEdge(callback, foldedGraph, masterEdge, localSourceNode, sourceDummy,
					localTargetNode, targetDummy);
			}
		}

		/// <summary>
		/// Used only when no virtual edge exists. Subclasses can override it; the default passes
		/// null for both arguments of CreateEdge and ignores the other parameters.
		/// </summary>
		protected virtual IEdge AddFirstSeparateEdge(IDummyEdgeCallback callback, IFoldedGraph foldedGraph,
			IEdge masterEdge, INode localSourceNode, bool sourceDummy, INode localTargetNode, bool targetDummy)
		{
			return callback.CreateEdge(null, null);
		}

		public override void CreateDummyEdgeAppearance(ICreateStyleCallback callback, IFoldedGraph foldedGraph,
			IEdge dummyEdge, IList<IEdge> masterEdges)
		{
			base.CreateDummyEdgeAppearance(callback, foldedGraph, dummyEdge, masterEdges);
		}

		protected override void CreateInitialStyle(ICreateStyleCallback callback, IFoldedGraph foldedGraph,
			IEdge dummyEdge, IList<IEdge> masterEdges)
		{
			base.CreateInitialStyle(callback, foldedGraph, dummyEdge, masterEdges);
		}

		protected override IEdgeStyle CreateEdgeStyle(IFoldedGraph foldedGraph, IEdge dummyEdge,
			IList<IEdge> masterEdges)
		{
            Logger.LogMessage("");
			return base.CreateEdgeStyle(foldedGraph, dummyEdge, masterEdges);
		}
	}
}
