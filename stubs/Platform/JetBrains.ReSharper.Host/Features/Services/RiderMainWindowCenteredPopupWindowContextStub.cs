// Stand-in for the IDE back end's popup contexts (JetBrains.ReSharper.Host.Features.Services
// .RiderMainWindowCenteredPopupWindowContextStub): a popup shown in the middle of the front end's main window, for
// work that no back-end window started. Plain: its layouter anchors nothing.
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Lifetimes;

namespace JetBrains.ReSharper.Host.Features.Services
{
  public class RiderMainWindowCenteredPopupWindowContextStub : PopupWindowContext
  {
    public static readonly RiderMainWindowCenteredPopupWindowContextStub Instance = new RiderMainWindowCenteredPopupWindowContextStub();

    private RiderMainWindowCenteredPopupWindowContextStub() : base(Lifetime.Eternal, null)
    {
    }

    public override IPopupLayouter CreateLayouter(Lifetime lifetime) => new DockingLayouter(lifetime, null, new Anchoring2D[0]);
  }
}
