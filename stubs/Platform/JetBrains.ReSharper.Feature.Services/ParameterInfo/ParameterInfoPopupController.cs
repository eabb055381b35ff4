// Stand-in for the IDE's parameter info
// (JetBrains.ReSharper.Feature.Services.ParameterInfo.ParameterInfoPopupController): shows the parameter info popup in
// an editor. Plain: records the handler shown while its lifetime lives.
using JetBrains.Lifetimes;
using JetBrains.TextControl;

namespace JetBrains.ReSharper.Feature.Services.ParameterInfo
{
  public class ParameterInfoPopupController
  {
    public AsyncLookupParameterInfoHandler Shown { get; private set; }

    public void PopupParameterInfo(Lifetime lifetime, AsyncLookupParameterInfoHandler handler, ITextControl textControl)
    {
      Shown = handler;
      lifetime.OnTermination(() => Shown = null);
    }
  }
}
