/*
 * Holds two sets of diagram elements: those to add and those to remove. The hash sets drop
 * duplicates, and the properties return the live sets so callers fill them directly.
 */
using System.Collections.Generic;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Util;

namespace JetBrains.Diagramming.DiagramsAPI.Graph {
  public class GraphDiff {
    protected readonly JetHashSet<IDiagramGraphElement> myNewElements = new JetHashSet<IDiagramGraphElement>();
    protected readonly JetHashSet<IDiagramGraphElement> myElementsToRemove = new JetHashSet<IDiagramGraphElement>();

    public ICollection<IDiagramGraphElement> NewElements {
      get { return myNewElements; }
    }

    public ICollection<IDiagramGraphElement> ElementsToRemove {
      get { return myElementsToRemove; }
    }

    /// <summary>
    /// True only when both sets are empty.
    /// </summary>
    public bool IsEmpty() {
      return myElementsToRemove.IsEmpty() && myNewElements.IsEmpty();
    }

    public void Clear() {
      myNewElements.Clear();
      myElementsToRemove.Clear();
    }
  }
}
