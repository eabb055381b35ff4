// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists.QuickListEx): a
// quick list loaded from a settings store, saved back to one.
using System.Collections.Generic;
using JetBrains.Application.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists
{
  public class QuickListEx
  {
    public QuickListEx(QuickList quickList)
    {
      QuickList = quickList;
    }

    public QuickList QuickList { get; }
    public List<TemplateReference> TemplateReferences => QuickList.TemplateReferences;

    public void SaveToStore(IContextBoundSettingsStore store) => StoredTemplatesProvider.Instance.SaveQuickList(QuickList, store);
  }
}
