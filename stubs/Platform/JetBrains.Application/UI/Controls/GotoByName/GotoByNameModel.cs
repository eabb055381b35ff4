// Stand-in for the IDE platform's go-to-by-name popup (JetBrains.Application.UI.Controls.GotoByName.GotoByNameModel):
// the items a completing edit box offers. Plain: it keeps them.
using System.Collections.Generic;
using JetBrains.Application.UI.Controls.JetPopupMenu.Detail;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Controls.GotoByName
{
  public class GotoByNameModel
  {
    public GotoByNameModel(Lifetime lifetime)
    {
    }

    public List<JetPopupMenuItem> Items { get; } = new List<JetPopupMenuItem>();
  }
}
