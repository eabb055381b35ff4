// Stand-in for the IDE platform's options (JetBrains.Application.UI.Options.OptionsDialog.OptionsManager): opens the
// options dialog at a page. Plain: records the pages asked for.
using System.Collections.Generic;

namespace JetBrains.Application.UI.Options.OptionsDialog
{
  public class OptionsManager
  {
    public List<string> PagesShown { get; } = new List<string>();

    public void ShowOptionsModal(string pageId) => PagesShown.Add(pageId);
  }
}
