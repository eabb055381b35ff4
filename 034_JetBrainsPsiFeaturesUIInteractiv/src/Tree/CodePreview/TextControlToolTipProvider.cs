/*
 * Supplies tooltips for text controls hosted in a canvas control. From the mouse message it finds
 * the document offset under the cursor and looks for a highlighter that covers that offset and has
 * a tooltip. It then wraps that rich text tooltip in a WinForms tooltip element positioned over
 * the highlighted range. The lookup runs inside a reentrancy guard and a read lock. If the guard
 * does not run the lookup, or nothing matches, null is returned.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Tooltips;
using JetBrains.DataFlow;
using JetBrains.Interop.WinApi;
using JetBrains.TextControl;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.TextControl.WinFormsImpl;
using JetBrains.Threading;
using JetBrains.UI.RichText;
using JetBrains.UI.SrcView.Tooltips;
using JetBrains.Util;

namespace JetBrains.Psi.Features.UIInteractive.Core.Tree.CodePreview
{
    /// <summary>
    /// Exported as a tooltip element finder with priority 10, and tied to the UI interactive zone.
    /// </summary>
    [ZoneMarker, ExportFindTooltipElementsAtCursorAttruibute(Priority = 10.0D)]
    internal class TextControlToolTipProvider : IFindTooltipElementsAtCursor, IRequire<IUIInteractiveZone>
    {
        [NotNull] private readonly IShellLocks myLocks;
        [NotNull] private readonly IDocumentMarkupManager myDocumentMarkupManager;

        public TextControlToolTipProvider([NotNull] IShellLocks locks, [NotNull] IDocumentMarkupManager documentMarkupManager)
        {
            myLocks = locks;
            myDocumentMarkupManager = documentMarkupManager;
        }

        public ITooltipElement TryFindElementUnderCursor(Lifetime lifetime, WindowsMessageEventArgs args)
        {
            CanvasControl textControlHost = Control.FromHandle(args.WindowHandle) as CanvasControl;
            // Messages for windows that are not canvas controls produce no tooltip.
            if (textControlHost == null)
                return null;

            ITooltipElement tooltipElement = null;
            myLocks.ReentrancyGuard.TryExecute("TextControlTooltipProvider", () => myLocks.ExecuteWithReadLock(() =>
            {
                var textControl = textControlHost.TextControl;
                var cursorPoint = args.Location;
                // The screen cursor point is converted to a document offset, which is then tested
                // against each highlighter's range.
                int documentOffset = textControl.Coords.FromScreen(cursorPoint).ToDocOffset();

                // Each matching highlighter overwrites tooltipElement, so the last one in
                // enumeration order wins.
                foreach (IHighlighter highlighter in myDocumentMarkupManager.GetMarkupModel(textControl.Document).GetHighlightersEnumerable())
                {
                    TextRange range = highlighter.Range;
                    if (!range.Contains(documentOffset) || !highlighter.HasToolTip) continue;

                    Rectangle headPosition = textControl.Coords.FromDocOffset(range.StartOffset).ToScreen();
                    Point startPoint = headPosition.Location;
                    Point endPoint = textControl.Coords.FromDocOffset(range.EndOffset).ToScreen().Location;

                    // The box spans the screen points of the range's start and end, widened by 1
                    // pixel and extended 8 pixels above and below. For start (100,200) and end
                    // (150,200) it is at x 100, y 192, with width 51 and height 16.
                    Rectangle rangeRect = new Rectangle(
                        new Point(Math.Min(startPoint.X, endPoint.X), Math.Min(startPoint.Y, endPoint.Y) - 8),
                        new Size(Math.Abs(startPoint.X - endPoint.X) + 1, Math.Abs(startPoint.Y - endPoint.Y) + 16)
                    );

                    // The cursor point is merged in when it lies outside the box, so the tooltip
                    // area includes the mouse position.
                    if (!rangeRect.Contains(cursorPoint))
                        rangeRect = Rectangle.Union(rangeRect, new Rectangle(cursorPoint, new Size(1, 1)));

                    // The area is converted from screen coordinates to the content control's
                    // client coordinates before it goes into the tooltip info.
                    Rectangle locationRect = User32Dll.Helpers.ScreenToClient(textControl.ContentControl.Handle, rangeRect);
                    tooltipElement = new WinFormsTooltipElement(lifetime, args.HWnd, cursorPoint,
                        new TooltipInfo((RichText) highlighter.ToolTip, locationRect), null);
                }
            }));

            return tooltipElement;
        }
    }
}
