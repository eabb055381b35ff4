// Stand-in for the IDE platform's control tracking (JetBrains.Application.UI.Components.SafeControlManager,
// ITopLevelOwner): the live controls of the UI application, registered when made and forgotten when disposed.
using System.Collections.Generic;
using System.Windows.Forms;

namespace JetBrains.Application.UI.Components
{
  public interface ITopLevelOwner
  {
    bool GetTopLevel();
  }

  public static class SafeControlManager
  {
    private static readonly HashSet<Control> ourControls = new HashSet<Control>();

    public static IEnumerable<Control> LiveControls
    {
      get { lock (ourControls) return new List<Control>(ourControls); }
    }

    public static void Register(Control control, IUIApplicationSimple environment)
    {
      lock (ourControls) ourControls.Add(control);
    }

    public static void ControlDisposed(Control control, bool disposing, IUIApplicationSimple environment)
    {
      lock (ourControls) ourControls.Remove(control);
    }
  }
}
