/*
 * Builds an XML description of a tree model view in an XDocument through the visitor callbacks.
 * Each visited model adds a "model" element, each model node a nested "node" element, and each
 * cell an attribute on the current node whose value is the text visited for that cell. myHead is
 * the container receiving new children, moved down and back up as nodes are entered and left.
 * myAttr is the attribute receiving text, or null when text should become a text node.
 */
using System.Xml;
using System.Xml.Linq;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;
using JetBrains.UI.RichText;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    internal class TreeModelViewXmlBuilder : TreeModelViewVisitor
    {
        private readonly XDocument myDocument;
        /// <summary>
        /// Current insertion point. It is pushed on entering a node and popped to the node's Parent
        /// on leaving it.
        /// </summary>
        private XContainer myHead;
        /// <summary>
        /// Last attribute created for a cell; text goes here until another cell replaces it.
        /// </summary>
        private XAttribute myAttr;

        public TreeModelViewXmlBuilder(TreeModelView modelView, XDocument document) : base(modelView)
        {
            myDocument = document;
            myHead = myDocument;
            myAttr = null;
        }

        public override void VisitTreeModel(TreeModel modelNode, IProgressIndicator progress)
        {
            // Cleared so text visited before the first cell is added as element text rather than
            // to a stale attribute.
            myHead = new XElement("model");
            myAttr = null;

            myDocument.Add(myHead);

            base.VisitTreeModel(modelNode, progress);

            myHead = myHead.Parent;
        }

        public override void VisitTreeModelNode(TreeModelNode modelNode, IProgressIndicator progress)
        {
            var element = new XElement("node");
            myHead.Add(element);
            myHead = element;
            base.VisitTreeModelNode(modelNode, progress);
            myHead = myHead.Parent;
        }

        public override void VisitTreeModelViewNodeCell(TreeModelViewNode modelViewNode, TreeModelViewColumn modelViewColumn, IProgressIndicator progress)
        {
            var hasName = !string.IsNullOrEmpty(modelViewColumn.Caption);
            // Columns without a caption are named "column" followed by their absolute index. Two
            // columns with the same caption get a numeric suffix so that each attribute name on
            // one element is distinct.
            var baseName = XmlConvert.EncodeLocalName(hasName ? modelViewColumn.Caption : "column" + modelViewColumn.AbsoluteIndex);
            var name = baseName;
            var element = myHead as XElement;
            // Example: three columns captioned "Name" on one node give attributes "Name", "Name_2"
            // and "Name_3". The check only runs when the head is an element.
            for (var i = 2; element != null && element.Attribute(name) != null; i++)
                name = baseName + "_" + i;
            myAttr = new XAttribute(name, "");
            myHead.Add(myAttr);
            base.VisitTreeModelViewNodeCell(modelViewNode, modelViewColumn, progress);
        }

        public override void VisitPresentableItem(IPresentableItem presentableItem,
                                                  IProgressIndicator progress)
        {
            AddText(presentableItem.RichText.Text);
        }

        public override void VisitRichTextBlock(RichTextBlock richTextBlock, IProgressIndicator progress)
        {
            AddText(richTextBlock.Text);
        }

        public override void VisitRichText(RichText richText, IProgressIndicator progress)
        {
            AddText(richText.Text);
        }

        /// <summary>
        /// Appends to the current cell's attribute so several text pieces of one cell join into one
        /// value; otherwise adds a text node to the current container.
        /// </summary>
        private void AddText(string text)
        {
            if (myAttr != null)
            {
                myAttr.Value += text;
            }
            else
            {
                myHead.Add(new XText(text));
            }
        }
    }
}
