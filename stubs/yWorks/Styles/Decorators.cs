// Stand-in for the yFiles style decorators and renderers (yWorks.yFiles.UI.Drawing, yWorks.Canvas.Styles,
// yWorks.Canvas.Drawing): a node style that adds a collapse button to a wrapped style, its renderer, the render
// context, and node styles made from WPF templates. Nothing is rendered here.
using System.Windows;
using System.Windows.Controls.Primitives;
using yWorks.Canvas.Drawing;
using yWorks.Canvas.Geometry.Structs;
using yWorks.Canvas.Styles;
using yWorks.yFiles.UI.Model;

namespace yWorks.Canvas.Styles
{
  public interface IRenderContext
  {
  }

  public interface IVisualStyle<in T>
  {
  }

  public interface IModelItemInstaller<in T>
  {
    void Install(IRenderContext context, T item);
  }
}

namespace yWorks.Canvas.Drawing
{
  /// <summary>The context visuals of a canvas are made in.</summary>
  public class CanvasVisualContext : IRenderContext
  {
  }
}

namespace yWorks.yFiles.UI.Drawing
{
  public interface INodeStyleRenderer
  {
  }

  public interface ICollapsibleNodeStyleDecorator : INodeStyle
  {
  }

  /// <summary>Draws the wrapped style with a shadow.</summary>
  public class ShadowNodeStyleDecorator : INodeStyle
  {
    public ShadowNodeStyleDecorator(INodeStyle wrapped)
    {
      Wrapped = wrapped;
    }

    public INodeStyle Wrapped { get; }
  }

  /// <summary>A node style that shows the wrapped style with a button that collapses or expands the group.</summary>
  public class CollapsibleNodeStyleDecorator : ICollapsibleNodeStyleDecorator
  {
    public CollapsibleNodeStyleDecorator(INodeStyle wrapped)
    {
      Wrapped = wrapped;
    }

    public INodeStyle Wrapped { get; set; }
    public InsetsD Insets { get; set; }
    public Style ButtonStyle { get; set; }
  }

  public class CollapsibleNodeStyleDecoratorRenderer : INodeStyleRenderer, IModelItemInstaller<INode>
  {
    protected virtual ToggleButton CreateButton(CanvasVisualContext context) => new ToggleButton();

    public virtual void Install(IRenderContext context, INode item)
    {
    }
  }

  /// <summary>A node style that shows a node with the WPF template of the resource key.</summary>
  public class NodeControlNodeStyle : INodeStyle
  {
    public NodeControlNodeStyle(object styleResourceKey)
    {
      StyleResourceKey = styleResourceKey;
    }

    public object StyleResourceKey { get; }

    /// <summary>The size the node's control would take; here the node's own size, as nothing is measured.</summary>
    public SizeD GetPreferredSize(INode node, IRenderContext context) => new SizeD(node.Layout.Width, node.Layout.Height);
  }

  /// <summary>A label style that shows a label with a WPF template.</summary>
  public class LabelControlLabelStyle : ILabelStyle
  {
    /// <summary>The resource key of the WPF template.</summary>
    public object Template { get; set; }
  }
}
