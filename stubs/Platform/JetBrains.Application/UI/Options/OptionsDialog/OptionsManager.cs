// Stand-in for the IDE platform's options (JetBrains.Application.UI.Options.OptionsDialog.OptionsManager): opens the
// options dialog. Plain: holds nothing.
namespace JetBrains.Application.UI.Options.OptionsDialog
{
  public class OptionsManager
  {
  }
}
