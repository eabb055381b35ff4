/*
 * An undoable removal of diagram items. The constructor records envoys for the type elements of
 * the leaf and nested nodes under the items being deleted. Do removes the items, clears empty
 * folders and invalid elements, and updates the canvas. Undo re-adds whichever cached types still
 * resolve.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Psi;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types.GraphActions
{
  internal class RemoveTypeElementAction : IGraphAction
  {
    public RemoveTypeElementAction(ICollection<IDiagramGraphElement> itemsToDelete, TypeDependenciesDiagramDescriptor typeDependenciesDiagramDescriptor)
    {
      myItemsToDelete = itemsToDelete;
      myTypeDependenciesDiagramDescriptor = typeDependenciesDiagramDescriptor;
      // Caching runs here, before Do, while the nodes under the items to delete are still in the
      // graph.
      CacheAllNestedTypeElements(itemsToDelete);
    }

    private void CacheAllNestedTypeElements(ICollection<IDiagramGraphElement> itemsToDelete)
    {
      // Only IDiagramGraphNode items are expanded; other graph elements in the collection
      // contribute no cached types.
      var diagramGraphNodes = myTypeDependenciesDiagramDescriptor.GetOnlylLeafAndAllNested(itemsToDelete.OfType<IDiagramGraphNode>());
      foreach (var diagramGraphNode in diagramGraphNodes)
      {
        var typeNode = diagramGraphNode as ITypeElementNode;
        if (typeNode != null && typeNode.TypeElement != null)
        {
          // An envoy is stored instead of the element so that Undo can re-resolve it later. Nodes
          // without a type element are skipped.
          var typeElementEnvoy = new DeclaredElementEnvoy<ITypeElement>(typeNode.TypeElement, null);
          myCachedTypeElements.Add(typeElementEnvoy);
        }
      }
    }
    
    public void Do()
    {
      // Each item is removed individually; the folder cleanup and canvas update run once, after
      // all removals.
      foreach (var itemToDelete in myItemsToDelete)
      {
        myTypeDependenciesDiagramDescriptor.RemoveElement(itemToDelete);
      }
      myTypeDependenciesDiagramDescriptor.ClearEmptyFoldersAndInvalidElements();

      myTypeDependenciesDiagramDescriptor.UpdateCanvas();
    }

    /// <summary>
    /// Elements whose envoy no longer resolves to a valid ITypeElement are dropped by
    /// SelectNotNull. Unlike Do, Undo makes only the AddTypeElementsCore call.
    /// </summary>
    public void Undo()
    {
      // use nested elements too. Closable elements are nested
      var typeElementsToAdd =
        myCachedTypeElements.SelectNotNull(envoy => envoy.GetValidDeclaredElement() as ITypeElement).ToList();
      myTypeDependenciesDiagramDescriptor.AddTypeElementsCore(typeElementsToAdd);
    }

    private readonly ICollection<IDeclaredElementEnvoy> myCachedTypeElements = new List<IDeclaredElementEnvoy>();
    private readonly ICollection<IDiagramGraphElement> myItemsToDelete;
    private readonly TypeDependenciesDiagramDescriptor myTypeDependenciesDiagramDescriptor;
  }
}
