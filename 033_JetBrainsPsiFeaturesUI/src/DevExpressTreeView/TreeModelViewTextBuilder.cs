/*
 * Writes a tree model view as indented plain text through the visitor callbacks of
 * TreeModelViewVisitor. Each view node becomes one line indented two spaces per depth level, and
 * its cells are joined with ", ". myLevel tracks the depth across the nested VisitTreeModelNode
 * calls.
 */
using System.IO;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.TreeModels;
using JetBrains.UI.RichText;
using System;
using JetBrains.Application.UI.Controls.Utils;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    internal class TreeModelViewTextBuilder : TreeModelViewVisitor
    {
        private readonly TextWriter myBuilder;
        /// <summary>
        /// Starts at -1 so the first node visited is raised to level 0 and gets no indent.
        /// </summary>
        private int myLevel = -1;


        public TreeModelViewTextBuilder(TreeModelView modelView, TextWriter builder) : base(modelView)
        {
            myBuilder = builder;
        }

        public override void VisitTreeModel(TreeModel modelNode, IProgressIndicator progress)
        {
            // Reset on each model visit, so a reused builder starts again at the left margin.
            myLevel = -1;
            base.VisitTreeModel(modelNode, progress);
        }

        public override void VisitTreeModelNode(TreeModelNode modelNode, IProgressIndicator progress)
        {
            myLevel++;
            // Example: a node at depth 2 is written with 4 leading spaces.
            myBuilder.Write(new String(' ',myLevel * 2));
            base.VisitTreeModelNode(modelNode, progress);
            myLevel--;
        }

        public override void VisitTreeModelViewNode(TreeModelViewNode modelViewNode, IProgressIndicator progress)
        {
            base.VisitTreeModelViewNode(modelViewNode, progress);
            // The line break is written after the base visit has written all of the node's cells.
            myBuilder.WriteLine();
        }

        public override void VisitTreeModelViewNodeCell(TreeModelViewNode modelViewNode, TreeModelViewColumn modelViewColumn, IProgressIndicator progress)
        {
            // The column with absolute index 0 gets no leading separator.
            if (modelViewColumn.AbsoluteIndex > 0)
                myBuilder.Write(", ");
            base.VisitTreeModelViewNodeCell(modelViewNode, modelViewColumn, progress);
        }

        public override void VisitPresentableItem(IPresentableItem presentableItem, IProgressIndicator progress)
        {
            myBuilder.Write(presentableItem.RichText.Text);
        }

        public override void VisitRichTextBlock(RichTextBlock richTextBlock, IProgressIndicator progress)
        {
            myBuilder.Write(richTextBlock.Text);
        }

        public override void VisitRichText(RichText richText, IProgressIndicator progress)
        {
            myBuilder.Write(richText.Text);
        }
    }
}
