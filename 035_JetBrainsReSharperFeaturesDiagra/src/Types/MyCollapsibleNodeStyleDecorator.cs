using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using yWorks.Canvas;
using yWorks.Canvas.Geometry;
using yWorks.Canvas.Geometry.Structs;
using yWorks.Canvas.Input;
using yWorks.Canvas.Model;
using yWorks.Canvas.Styles;
using yWorks.Support.Annotations;
using yWorks.yFiles.UI.Drawing;
using yWorks.yFiles.UI.Input.Handles;
using yWorks.yFiles.UI.Input.Handles.Details;
using yWorks.yFiles.UI.LabelModels;
using yWorks.yFiles.UI.Model;
using yWorks.yFiles.UI.Options;
using INodeStyle = yWorks.yFiles.UI.Drawing.INodeStyle;
using INodeStyleRenderer = yWorks.yFiles.UI.Drawing.INodeStyleRenderer;
using INode = yWorks.yFiles.UI.Model.INode;
using ShapeNodeStyle = yWorks.yFiles.UI.Drawing.ShapeNodeStyle;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
    /// <summary>
    /// Node style that wraps another INodeStyle and places a collapse button on group nodes.
    /// Installation goes through the yFiles CollapsibleNodeStyleDecoratorRenderer, while Renderer
    /// exposes the MyCollapsibleNodeStyleDecoratorRenderer passed to the two-argument constructor.
    /// </summary>
    public class MyCollapsibleNodeStyleDecorator : ICollapsibleNodeStyleDecorator, INodeStyle, IVisualStyle<INode>, IModelItemInstaller<INode>, ICloneable
    {
        [DefaultValue(null)]
        public Style ButtonStyle
        {
            get { return _style; }
            set { _style = value; }
        }

        /// <summary>
        /// Defines the default <see cref="T:yWorks.yFiles.UI.Model.IModelParameter"/> which places the button on the <see cref="T:yWorks.yFiles.UI.Model.INode"/>.
        /// The default value is <see cref="P:yWorks.yFiles.UI.LabelModels.InteriorLabelModel.NorthWest"/>. This will also be the origin for the <see cref="P:yWorks.yFiles.UI.Drawing.CollapsibleNodeStyleDecorator.Insets"/>.
        /// </summary>
        /// <remarks>
        /// The parameter has to supply a zero size <see cref="T:yWorks.Canvas.Geometry.Structs.SizeD"/>, otherwise the location will be incorrect.
        /// This constraint is met by the built-in parameters such as <see cref="P:yWorks.yFiles.UI.LabelModels.InteriorLabelModel.NorthWest"/>.
        /// </remarks>
        public ILabelModelParameter ButtonLocationParameter
        {
            get { return _buttonLocationParameter; }
            set
            {
                // A null parameter would leave the button with no placement, so it is rejected
                // here rather than failing later during layout.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                _buttonLocationParameter = value;
            }
        }

        /// <summary>
        /// Defines the <see cref="T:yWorks.Canvas.Geometry.Structs.InsetsD"/>, which are used as offset from the origin of
        /// the <see cref="P:yWorks.yFiles.UI.Drawing.CollapsibleNodeStyleDecorator.ButtonLocationParameter"/>. The default value is
        /// 5,16,5,5.
        /// </summary>
        /// <remarks>
        /// Please note that, dependent on the particular <see cref="P:yWorks.yFiles.UI.Drawing.CollapsibleNodeStyleDecorator.ButtonLocationParameter"/>,
        /// negative values might be required to ensure that the button is at the proper location.
        /// </remarks>
        [DefaultValue(typeof(InsetsD), "5, 16, 5, 5")]
        public InsetsD Insets
        {
            get { return _insets; }
            set { _insets = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="T:yWorks.yFiles.UI.Drawing.INodeStyle"/> for the visual representation 
        /// of the wrapped node.
        /// </summary>
        public INodeStyle Wrapped
        {
            get { return _myWrapped; }
            set
            {
                // Rejecting null keeps Wrapped always usable for drawing the node body.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                _myWrapped = value;
            }
        }

        /// <summary>
        /// Instantiates a new instance with a default <see cref="P:JetBrains.ReSharper.Features.Diagramming.Types.MyCollapsibleNodeStyleDecorator.Wrapped"/>.
        /// </summary>
        public MyCollapsibleNodeStyleDecorator()
            : this(new ShapeNodeStyle())
        {
        }

        private ILabelModelParameter _buttonLocationParameter = InteriorLabelModel.NorthWest;
        /// <summary>
        /// Order is left, top, right, bottom. The larger top inset of 16 leaves room for the button
        /// above the group's content.
        /// </summary>
        private InsetsD _insets = new InsetsD(5.0, 16.0, 5.0, 5.0);

        /// <summary>
        /// Instantiates a new instance with a <see cref="P:JetBrains.ReSharper.Features.Diagramming.Types.MyCollapsibleNodeStyleDecorator.Wrapped"/>, which has the given <paramref name="decoratedStyle"/>.
        /// </summary>
        public MyCollapsibleNodeStyleDecorator([NotNull] INodeStyle decoratedStyle)
        {
            // Routed through the property so that a null decoratedStyle throws
            // ArgumentNullException.
            this.Wrapped = decoratedStyle;
            _renderer = new CollapsibleNodeStyleDecoratorRenderer();
        }

        void IModelItemInstaller<INode>.Install(IRenderContext context, INode item)
        {
            // Installation is handed to the yFiles decorator renderer created in the constructor,
            // not to the custom renderer returned by Renderer.
            _renderer.Install(context, item);
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>A copy of this instance.</returns>
        public object Clone()
        {
            // MemberwiseClone is shallow, so a clone shares both renderers, the wrapped style, the
            // button Style and the location parameter with this instance.
            return MemberwiseClone();
        }
        
        public INodeStyleRenderer Renderer
        {
            // Falls back to the install renderer unless the two-argument constructor was used,
            // because the other constructors never assign myRenderer.
            get { return myRenderer ?? _renderer; }
        }
        
        private readonly CollapsibleNodeStyleDecoratorRenderer _renderer;
        private INodeStyle _myWrapped;
        private Style _style;

        private readonly MyCollapsibleNodeStyleDecoratorRenderer myRenderer;

        public MyCollapsibleNodeStyleDecorator(ShapeNodeStyle masterStyle,
                                                  MyCollapsibleNodeStyleDecoratorRenderer renderer) : this(masterStyle)
        {
            // Only set after the chained constructor has assigned Wrapped and created the install
            // renderer.
            myRenderer = renderer;
        }
    }
}
