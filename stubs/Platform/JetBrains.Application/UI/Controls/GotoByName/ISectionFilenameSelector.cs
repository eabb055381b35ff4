// Stand-in for the IDE platform's go-to dialogs
// (JetBrains.Application.UI.Controls.GotoByName.ISectionFilenameSelector): picks a file name for a section of a new
// file.
namespace JetBrains.Application.UI.Controls.GotoByName
{
  public interface ISectionFilenameSelector
  {
  }
}
