/*
 * Declares the zone marker for this namespace, requiring PsiFeaturesImplZone, and the delegate and
 * interface contracts used by the tree view code: visitors over tree models and views, tree
 * export, cell presentation, highlighting, cell rendering and custom node drawing. The file holds
 * only declarations and no behaviour.
 */
using System;
using System.Collections.Generic;
using DevExpress.Utils;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;

namespace JetBrains.Psi.Features.UI
{
    /// <summary>
    /// Ties this namespace to PsiFeaturesImplZone, so its components depend on that zone being
    /// active.
    /// </summary>
    [ZoneMarker]
    public class ZoneMarker : IRequire<PsiFeaturesImplZone>
    { }
}

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    /// <summary>
    /// Both results come back through out parameters: the node's check state, and whether the node
    /// shows a check box at all.
    /// </summary>
    public delegate void GetTreeNodeCheckStateHandler(DevExpressTreeNode node, out System.Windows.Forms.CheckState state, out bool hasCheckBox);

    /// <summary>
    /// Adds view-level callbacks to the model visitor. The text and XML builders override these
    /// through TreeModelViewVisitor.
    /// </summary>
    public interface ITreeModelViewVisitor : ITreeModelVisitor
    {
        void VisitTreeModelView(TreeModelView modelView, JetBrains.Application.Progress.IProgressIndicator progress);
        void VisitTreeModelViewNode(TreeModelViewNode modelViewNode, JetBrains.Application.Progress.IProgressIndicator progress);
        void VisitTreeModelViewNodeCell(TreeModelViewNode modelViewNode, TreeModelViewColumn modelViewColumn, JetBrains.Application.Progress.IProgressIndicator progress);
    }

    /// <summary>
    /// One callback per kind of element met while walking a model, from the model and its nodes
    /// down to images, rich text blocks and strings.
    /// </summary>
    public interface ITreeModelVisitor
    {
        void VisitTreeModel(JetBrains.Application.UI.TreeModels.TreeModel modelNode, JetBrains.Application.Progress.IProgressIndicator progress);
        void VisitTreeModelNode(JetBrains.Application.UI.TreeModels.TreeModelNode modelNode, JetBrains.Application.Progress.IProgressIndicator progress);
        void VisitPresentableItemBlock(JetBrains.Application.UI.Controls.Utils.PresentableItemBlock presentableItemBlock, JetBrains.Application.Progress.IProgressIndicator progress);
        void VisitPresentableItem(JetBrains.Application.UI.Controls.Utils.IPresentableItem presentableItem, JetBrains.Application.Progress.IProgressIndicator progress);
        void VisitPresentableItemImage(JetBrains.Application.UI.Controls.Utils.PresentableItemImage presentableItemImage, JetBrains.Application.Progress.IProgressIndicator progress);
        void VisitRichTextBlock(JetBrains.UI.RichText.RichTextBlock richTextBlock, JetBrains.Application.Progress.IProgressIndicator progress);
        void VisitRichText(JetBrains.UI.RichText.RichText richText, JetBrains.Application.Progress.IProgressIndicator progress);
        void VisitRichString(JetBrains.UI.RichText.RichString richString, JetBrains.Application.Progress.IProgressIndicator progress);
    }

    public interface IExportableDescriptor
    {
        /// <summary>
        /// Writes the view to the stream in the given format. onlySelection limits the output to
        /// the selected nodes, and progress is passed for reporting.
        /// </summary>
        void ExportTreeView(
            TreeModelView modelView, 
            JetBrains.Application.UI.TreeBrowser.ExportTreeViewFormat format,
            bool onlySelection, 
            System.IO.Stream output, 
            JetBrains.Application.Progress.IProgressIndicator progress);
    }

    /// <summary>
    /// Cell content as an image collection plus rich text, with the text's size measured for a
    /// given Graphics and render parameters.
    /// </summary>
    public interface ITreeCellPresentation
    {
        DevExpressTreeNode Node { get; }
        PresentableItemImageCollection Images { get; }

        RichText RichText { get; }
        System.Drawing.Size GetRichTextSize(System.Drawing.Graphics graphics, RenderParams renderParams);
    }

    /// <summary>
    /// Links a highlight to a view node; IsValid reports whether it still applies.
    /// </summary>
    public interface ITreeModelViewHighlighter
    {
        TreeModelViewNode ViewNode { get; }

        bool IsValid { get; }
    }

    /// <summary>
    /// Cell data is passed as object, so each implementation interprets its own data type.
    /// </summary>
    public interface ICellRenderer
    {
        IEnumerable<IconId> GetImages(object data);

        System.Drawing.Rectangle GetTextBounds(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, object data, RenderParams renderParams);
        /// <summary>
        /// Animation support defaults to false when callers omit it.
        /// </summary>
        void Render(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, object data, RenderParams renderParams, bool isAnimationSupported = false);
        System.Drawing.Size Measure(System.Drawing.Graphics graphics, object data, RenderParams renderParams);
        /// <summary>
        /// Returns whatever object lies under the point, and through hitRect the area it occupies.
        /// </summary>
        object HitTest(System.Drawing.Graphics graphics, System.Drawing.Point point, System.Drawing.Rectangle bounds, object data, RenderParams renderParams,
            out System.Drawing.Rectangle hitRect);

        System.Drawing.Rectangle GetToolTipRectangle(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, object data, RenderParams renderParams);
        IWindowlessControl GetToolTipPainter(object data, RenderParams renderParams);
        string GetText(object data);
    }

    /// <summary>
    /// Lets a node replace standard cell drawing with its own measuring, drawing and selection
    /// painting, receiving both the model node and its view node.
    /// </summary>
    public interface ICustomModelNodePresenter
    {
        System.Drawing.Size Measure(System.Drawing.Graphics g, TreeModelNode modelNode, TreeModelViewNode viewNode, RenderParams renderParams);
        void Draw(System.Drawing.Graphics g, System.Drawing.Rectangle bounds, TreeModelNode modelNode, TreeModelViewNode viewNode, RenderParams renderParams);
        void DrawSelection(System.Drawing.Graphics g, System.Drawing.Rectangle bounds, TreeModelNode modelNode, TreeModelViewNode viewNode, System.Drawing.Color selectionColor, RenderParams renderParams);
    }
}
