/*
 * Strips elements whose program structure has gone invalid out of a pending graph diff. Nodes that
 * fail IsPsiValid, and edges whose source or target fails it, are moved from myNewElements to
 * myElementsToRemove, both inherited from GraphDiff.
 */
using System.Collections.Generic;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.DiagramsAPI.Graph;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
    internal class PsiElementsGraphDiff : GraphDiff
    {
        internal void HandleInvalidPsiElements()
        {
            // Invalid elements are gathered first and removed afterwards, because removing from
            // myNewElements while the foreach enumerates it would break the enumeration.
            List<IDiagramGraphElement> invalidElements = new List<IDiagramGraphElement>();

            foreach (var newElement in myNewElements)
            {
                IDeclaredElementNode node = newElement as IDeclaredElementNode;
                if (node != null)
                {
                    if (!node.IsPsiValid())
                    {
                        invalidElements.Add(node);
                    }
                }

                // Each element is tried both as a node and as an edge; only the cast that succeeds
                // adds it.
                var edge = newElement as ITypesRelationEdge;
                if (edge != null)
                {
                    if (!edge.Source.IsPsiValid() || !edge.Target.IsPsiValid())
                    {
                        invalidElements.Add(edge);
                    }
                }
            }

            foreach (var invalidElement in invalidElements)
            {
                // not valid, must be removed
                myElementsToRemove.Add(invalidElement);
                myNewElements.Remove(invalidElement);
            }
        }
    }
}
