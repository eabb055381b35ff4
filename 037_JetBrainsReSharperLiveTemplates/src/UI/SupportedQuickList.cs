using JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Support;

namespace JetBrains.ReSharper.LiveTemplates.UI
{
  /// <summary>
  /// A quick list offered for a template, with the support that offers it; shown by the name of its main point.
  /// </summary>
  public class SupportedQuickList
  {
    public SupportedQuickList(QuickListSupport quickListSupport, QuickList quickList)
    {
      QuickListSupport = quickListSupport;
      QuickList = quickList;
    }

    public QuickListSupport QuickListSupport { get; }
    public QuickList QuickList { get; }
    public ITemplateScopePoint MainPoint => QuickListSupport.MainPoint;

    public override string ToString() => MainPoint.PresentableShortName;
  }
}
