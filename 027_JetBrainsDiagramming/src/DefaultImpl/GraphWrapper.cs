/*
 * Defines a graph wrapper that passes all its services straight to the yFiles wrapper base, and an
 * undoable action that removes a set of diagram elements. RemoveNodesAction gives the same stored
 * collection to the descriptor in both Do and Undo, and refreshes the layout after each.
 */
using System.Collections.Generic;
using System.Windows;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.DataFlow;
using JetBrains.Diagramming.Wrapper;
using yWorks.Canvas.Geometry;

namespace JetBrains.Diagramming.DefaultImpl
{
  public class AnyGraphWrapper : YFilesGraphWrapperBase {
    
    public AnyGraphWrapper(IDiagramGraph graph, Lifetime lifetime, IActionBarManager actionBarManager, IUIApplication uiApplication, IColorThemeManager colorThemeManager) : base(graph, lifetime, actionBarManager, uiApplication, colorThemeManager) {
    }
  }
  public class RemoveNodesAction : IGraphAction {

    /// <summary>
    /// This is the caller's collection object, not a copy, so later changes to it reach both Do and
    /// Undo.
    /// </summary>
    private readonly ICollection<IDiagramGraphElement> myItemsToDelete;
    private readonly DiagramDescriptorBase myDiagramDescriptorBase;

    public RemoveNodesAction(ICollection<IDiagramGraphElement> itemsToDelete, DiagramDescriptorBase diagramDescriptorBase) {
      myItemsToDelete = itemsToDelete;
      myDiagramDescriptorBase = diagramDescriptorBase;
    }

    /// <summary>
    /// Elements are removed before RefreshLayout so that the layout sees the reduced element set.
    /// </summary>
    public void Do() {
      myDiagramDescriptorBase.RemoveElementsInternal(myItemsToDelete);
      myDiagramDescriptorBase.RefreshLayout();
    }

    public void Undo() {
      myDiagramDescriptorBase.AddElementsInternal(myItemsToDelete);
      myDiagramDescriptorBase.RefreshLayout();
    }

  }
}
