/*
 * Registers, as a shell feature part active in the interactive UI zone, the view that renders
 * refactoring notification models. Each CreateControl call returns a new
 * RefactoringNotificationControl.
 */
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.UI.SrcView.ContextNotifications;
using System.Windows.Controls;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [ShellFeaturePart]
  [ZoneMarker(typeof (IUIInteractiveZone))]
  public class RefactoringNotificationView :
    ContextNotificationView<RefactoringNotificationModel>
  {
    public override Control CreateControl()
    {
      return new RefactoringNotificationControl();
    }
  }
}
