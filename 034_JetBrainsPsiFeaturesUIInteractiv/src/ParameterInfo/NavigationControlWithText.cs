/*
 * Draws a small parameter info navigator: a down button at the left edge, an up button at the
 * right edge, and an "i of n" caption between them, in the inactive parameter info theme colours.
 * SetText stores the candidate count and requests a repaint. UpdateControls places the buttons and
 * the caption each time the base class asks for a layout. GetPreferredSize sizes the control for
 * the widest caption the stored count can produce.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionsRevised.Shortcuts;
using JetBrains.Application.UI.Components;
using JetBrains.ReSharper.Feature.Services.ParameterInfo;
using JetBrains.ReSharper.Feature.Services.ParameterInfo.Theming;
using JetBrains.UI.Controls.Caption;
using JetBrains.UI.Controls.Utils;

namespace JetBrains.Psi.Features.UIInteractive.Core.ParameterInfo
{
    internal class NavigationControlWithText :

        NavigationControlBase

    {
      private readonly IUIApplication myUiapp;
      private readonly CaptionText myText;
      /// <summary>
      /// Remembered so that GetPreferredSize can size the control for the current number of
      /// candidates.
      /// </summary>
      private int myNCandidates;

      public NavigationControlWithText(IActionManager actionManager, IActionShortcuts shortcutManager, IUIApplication uiapp
        )
        : base(actionManager, shortcutManager, uiapp)
      {
        myUiapp = uiapp;
        myText = new CaptionText("", this, true);
        myText.DesiredSizeChanged += OnTextSizeChanged;
        Size = CalculateDesiredSize();
      }

      private void OnTextSizeChanged(object sender, EventArgs e)
      {
        CalculateDesiredSize();
      }

      public void SetText(int iCandidate, int nCandidates)
      {
        myNCandidates = nCandidates;
        // The index is zero-based, so SetText(2, 5) shows "3 of 5".
        myText.Text = string.Format("{0} of {1}", iCandidate + 1, nCandidates);
        Invalidate();
      }

      protected override void UpdateControls()
      {
        CalculateDesiredSize();

        int leftControl = 2;
        int rightControl = Width - 2;

        // Centres the 10-pixel buttons vertically, for example an alignment height of 16 gives a
        // top of 3.
        int top = (myAlignmentHeight - 10)/2;

        ControlUtil.SetControlBounds(myUpButton,
            new Point(Width - 10 - 2, top), ourButtonSize);
        rightControl = myUpButton.Left - 2;

        ControlUtil.SetControlBounds(myDownButton, new Point(2, top), ourButtonSize);
        leftControl = myDownButton.Right + 2;

        // The caption fills the gap between the two buttons, and its height is at least the
        // alignment height.
        myText.Rectangle = new Rectangle(leftControl, 0, rightControl - leftControl,
            Math.Max(myAlignmentHeight, myText.DesiredSize.Height));

        BackColor = myUiapp.Theming.GetCurrentColorTheme().GetGDIColor(ParameterInfoThemeColor.ParameterInfoInactiveBackground);
        myText.ForeColor = myUiapp.Theming.GetCurrentColorTheme().GetGDIColor(ParameterInfoThemeColor.ParameterInfoInactiveForeground);
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        Graphics g = e.Graphics;
        myText.Draw(g);
        base.OnPaint(e);
      }

      public Size GetMaximumSize(int nCandidates)
      {
        // Estimates the digit count from the base-10 logarithm, for example 25 candidates give
        // ceiling(1.398) = 2, so the sample text is "00 of 00"; one or fewer candidates give a
        // single digit.
        int nChars = nCandidates <= 1 ? 1 : (int) Math.Ceiling(Math.Log10(nCandidates));
        CaptionText examplText = new CaptionText(new string('0', nChars) + " of " +  new string('0', nChars), this, true);
        Size size = examplText.DesiredSize;
        // Adds 28 pixels to the sample caption's width and keeps the height at no less than 14.
        return new Size(size.Width + 8 + 20, Math.Max(14, size.Height));
      }

      public override Size GetPreferredSize(bool isFirst, bool isLast)
      {
        return GetMaximumSize(myNCandidates);
      }
    }
}
