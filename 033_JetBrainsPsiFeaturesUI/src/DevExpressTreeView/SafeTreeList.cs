/*
 * Makes a TreeList that registers itself with SafeControlManager when built and reports its
 * disposal there. The environment it was created with, which may be null, is passed on both times.
 */
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Annotations;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public abstract class SafeTreeList : DevExpress.XtraTreeList.TreeList, ITopLevelOwner
  {
    [CanBeNull]
    public IUIApplication Environment { get; private set; }

    protected SafeTreeList([CanBeNull] IUIApplication environment)
    {
      Environment = environment;
      SafeControlManager.Register(this, environment);
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      // Reported after base disposal, with the same disposing flag.
      SafeControlManager.ControlDisposed(this, disposing, Environment);
    }

    /// <summary>
    /// Exposes the control's protected GetTopLevel through the interface.
    /// </summary>
    bool ITopLevelOwner.GetTopLevel()
    {
      return base.GetTopLevel();
    }
  }
}
