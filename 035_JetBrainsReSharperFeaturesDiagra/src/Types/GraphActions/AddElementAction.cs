/*
 * An undoable graph action that adds type elements to the type dependencies diagram. The
 * constructor drops the elements that are already displayed. Do adds the rest through
 * AddTypeElementsCore. Undo removes the nodes of exactly those elements, clears empty folders and
 * invalid elements, then redraws the canvas.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Psi;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types.GraphActions
{
  internal class AddElementAction : IGraphAction
  {
    /// <summary>
    /// The Except is computed once, at construction. For example, adding {A, B} while A is already
    /// displayed stores only {B}, so Undo later removes B and leaves A.
    /// </summary>
    public AddElementAction(ICollection<ITypeElement> typeElementsToAdd, TypeDependenciesDiagramDescriptor typeDependenciesDiagramDescriptor)
    {
      // remove already added elements from typeElementsToAdd list
      myTypeElementsToAdd = typeElementsToAdd.Except(typeDependenciesDiagramDescriptor.DisplayedElements).ToList();
      myTypeDependenciesDiagramDescriptor = typeDependenciesDiagramDescriptor;
    }

    public void Do()
    {
      // Do and Undo both run inside an explicit universal compilation context when none is already
      // set.
      using (CompilationContextCookie.GetExplicitUniversalContextIfNotSet())
      {
        myTypeDependenciesDiagramDescriptor.AddTypeElementsCore(myTypeElementsToAdd);
      }
    }

    public void Undo()
    {
      using (CompilationContextCookie.GetExplicitUniversalContextIfNotSet())
      {
        foreach (var typeElement in myTypeElementsToAdd)
        {
          var node = myTypeDependenciesDiagramDescriptor.TypeDependenciesGraph.GetTypeElementNode(typeElement);
          // Elements that no longer have a node in the graph are skipped rather than removed.
          if (node != null)
            myTypeDependenciesDiagramDescriptor.RemoveElement(node);
        }
        myTypeDependenciesDiagramDescriptor.ClearEmptyFoldersAndInvalidElements();
        myTypeDependenciesDiagramDescriptor.UpdateCanvas();
      }
    }

    private readonly TypeDependenciesDiagramDescriptor myTypeDependenciesDiagramDescriptor;
    private readonly ICollection<ITypeElement> myTypeElementsToAdd;
  }
}
