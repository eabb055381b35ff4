// Stand-in for the IDE platform's go-to popups (JetBrains.Application.UI.Controls.GotoByName.GotoByNameController):
// the controller of one go-to-by-name popup. Plain.
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Controls.GotoByName
{
  public class GotoByNameController
  {
    public GotoByNameController(Lifetime lifetime, string title)
    {
      Lifetime = lifetime;
      Title = title;
    }

    public Lifetime Lifetime { get; }
    public string Title { get; }
  }
}
