/*
 * Renders the extract-method options view. It builds the options panel from the automation model's
 * workflow and model and hosts the panel inside an EitherControl.
 */
using System.Drawing;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common;
using JetBrains.UI.SrcView.Automation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.UserControl)]
  public class ExtractMethodViewControl : ViewControl<ExtractMethodOptionsViewControlModel>
  {
    protected override System.Windows.UIElement OnRenderView(Lifetime lifetime, ExtractMethodOptionsViewControlModel automation)
    {
      // The 200 by 200 minimum size keeps the hosted panel from shrinking below a usable area.
      return new EitherControl(new ExtractMethodOptionsPagePanel(automation.Workflow, automation.Model))
      {
        Control =
          {
            MinimumSize = new Size(200, 200)
          }
      };
    }
  }
}
