/*
 * A persisted setting holding the refactoring wizard window's position, stored as a point relative
 * to the main window under the dialog-window settings group.
 */
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Settings;
using JetBrains.UI.Settings;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
	[ZoneMarker(typeof(IUIInteractiveZone))]
  [SettingsKey(typeof(DialogWindowsSettings), "Refactoring wizard dialog layout")]
  public class RefactoringWizardWindowSettings
  {
    [SettingsEntry(default(PointRelativeToMainWindow), "Relative position of the top-center point of the refactorings window")]
    public PointRelativeToMainWindow Location;
  }
}
