// Stand-in for the IDE platform's tree views (JetBrains.Application.UI.Controls.TreeView): the controller that tells
// a tree view how to show a model (multi-selection, quick search, visibility, initial expansion, drag and drop), the
// presenter that fills a node's presentation by the type of its data value, the node's state it is presented in, and
// the drag-and-drop answers and places.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.Application.UI.Controls.TreeView
{
  public interface ITreeViewController
  {
    bool SupportMultiSelection { get; }
    bool RootNodesCollapsable { get; }
    bool AutoExpandSingleChild { get; }
    bool UpdateColumnWidthsOnNodeCreation { get; }
    bool DragDropSupported { get; }
    bool GuardActions { get; }
    bool QuickSearchSupported { get; }
    bool QuickSearchMatches(TreeModelNode modelNode, string quickSearchText);
    bool VisibilitySupported { get; }
    bool VisibilityState(TreeModelNode modelNode);
    bool ExpandNodeInitially(TreeModelNode modelNode);

    /// <summary>The nodes focused and selected when the model is first shown; null for none.</summary>
    IEnumerable<TreeModelNode> GetDefaultNodes(TreeModel model);
  }

  public class PresentationState
  {
    public bool Expanded { get; set; }
    public bool Selected { get; set; }
    public bool Focused { get; set; }
  }

  /// <summary>Presents an element into an item by the type of its value (a tree node's data value).</summary>
  public class StructuredPresenter<TElement, TItem>
  {
    private readonly List<KeyValuePair<Type, Action<object, TItem, TElement, PresentationState>>> myPresenters =
      new List<KeyValuePair<Type, Action<object, TItem, TElement, PresentationState>>>();

    public void Present<TValue>(Action<TValue, TItem, TElement, PresentationState> present) =>
      myPresenters.Add(new KeyValuePair<Type, Action<object, TItem, TElement, PresentationState>>(typeof(TValue),
        (value, item, element, state) => present((TValue) value, item, element, state)));

    protected virtual object GetValue(TElement element) => element is TreeModelNode node ? node.DataValue : element;

    /// <summary>The first presenter whose value type fits; the item is left as it is when none fits.</summary>
    public void UpdateItem(TElement element, TItem item, PresentationState state)
    {
      var value = GetValue(element);
      if (value == null) return;
      foreach (var presenter in myPresenters.Where(x => x.Key.IsInstanceOfType(value)))
      {
        presenter.Value(value, item, element, state);
        return;
      }
    }
  }

  public enum RelativeLocation { Undefined, Before, Into, After }

  public class DragResponse
  {
    public DragResponse(DragDropEffects beforeEffects, DragDropEffects intoEffects, DragDropEffects afterEffects)
    {
      BeforeEffects = beforeEffects;
      IntoEffects = intoEffects;
      AfterEffects = afterEffects;
    }

    public DragDropEffects BeforeEffects { get; }
    public DragDropEffects IntoEffects { get; }
    public DragDropEffects AfterEffects { get; }
  }

  public class ContextMenuEventArgs : EventArgs
  {
    public ContextMenuEventArgs(Point location, bool mouseEvent)
    {
      Location = location;
      MouseEvent = mouseEvent;
    }

    public Point Location { get; }
    public bool MouseEvent { get; }
  }
}

namespace JetBrains.Application.UI.Controls.TreeView.Impl
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Controls.GenericTreeListView
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
