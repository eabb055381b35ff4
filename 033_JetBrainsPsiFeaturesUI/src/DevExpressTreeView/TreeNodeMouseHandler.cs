/*
 * Declares a callback carrying a mouse button, a point and the tree node involved.
 */
using System.Drawing;
using System.Windows.Forms;

#pragma warning disable 1591

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public delegate void TreeNodeMouseHandler(MouseButtons button, Point point, DevExpressTreeNode node);
}
