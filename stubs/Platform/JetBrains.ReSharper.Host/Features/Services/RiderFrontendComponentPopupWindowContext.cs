// Stand-in for the IDE back end's popups (JetBrains.ReSharper.Host.Features.Services.RiderFrontendComponentPopupWindowContext):
// a popup shown beside a control of the front end, by the control's anchor id. Plain.
namespace JetBrains.ReSharper.Host.Features.Services
{
  public class RiderFrontendComponentPopupWindowContext
  {
    public RiderFrontendComponentPopupWindowContext(string componentAnchorId)
    {
      ComponentAnchorId = componentAnchorId;
    }

    public string ComponentAnchorId { get; }
  }
}
