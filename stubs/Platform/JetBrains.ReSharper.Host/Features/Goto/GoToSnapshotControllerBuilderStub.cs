// Stand-in for the IDE back end's go-to popups (JetBrains.ReSharper.Host.Features.Goto.GoToSnapshotControllerBuilderStub):
// the solution component a profiler replaces to offer its go-to-snapshot-method popup. Plain.
using JetBrains.Application.UI.Controls.GotoByName;
using JetBrains.Lifetimes;

namespace JetBrains.ReSharper.Host.Features.Goto
{
  public abstract class GoToSnapshotControllerBuilderStub
  {
    public abstract GotoByNameController Create(Lifetime popupLifetime);
  }
}
