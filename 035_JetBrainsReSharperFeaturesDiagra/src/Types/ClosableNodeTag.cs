/*
 * Lets a user close a diagram element from its node. Executing the OnRemove command fires the
 * wrapper's ItemDeletedSignal with a one-element array holding that element, and Dispose drops
 * both references.
 */
using System;
using System.Windows.Input;
using JetBrains.Application.UI.Commands;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.UIAutomation;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  public class ClosableNodeTag : AAutomation, IClosableNode, IDisposable
  {
    private IDiagramGraphElement myDiagramGraphElement;
    private TypeDependenciesDiagramWrapper myTypeDependenciesDiagramWrapper;

    public ClosableNodeTag(IDiagramGraphElement diagramGraphElement, TypeDependenciesDiagramWrapper typeDependenciesDiagramWrapper)
    {
      myDiagramGraphElement = diagramGraphElement;
      myTypeDependenciesDiagramWrapper = typeDependenciesDiagramWrapper;
    }

    /// <summary>
    /// Each read builds a new SimpleCommand, passing true as its second argument. The lambda reads
    /// both fields only when the command executes, not when it is created.
    /// </summary>
    public ICommand OnRemove
    {
      get
      {
        return new SimpleCommand(() =>
                                   {
                                     var items = new[] {myDiagramGraphElement};
                                     myTypeDependenciesDiagramWrapper.ItemDeletedSignal.Fire(items);
                                   }, true);
      }
    }
    /// <summary>
    /// Only nulls the two references; it fires nothing and unsubscribes nothing.
    /// </summary>
    public void Dispose()
    {
      myTypeDependenciesDiagramWrapper = null;
      myDiagramGraphElement = null;
    }
  }
}
