// Stand-in for the IDE's options pages (OptionsSettingsSmartContext): the settings an options page edits, the
// platform's JetBrains.Application.UI.Options.OptionsSettingsSmartContext under the name the front end's pages import.
// Plain: a binding keeps a page's property and the stored entry equal both ways, the property taking the stored value
// first.
using System;
using System.Linq.Expressions;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.IDE.UI.Options
{
  public class OptionsSettingsSmartContext : JetBrains.Application.UI.Options.OptionsSettingsSmartContext
  {
    private readonly IContextBoundSettingsStoreLive mySettingsStore;

    public OptionsSettingsSmartContext(IContextBoundSettingsStoreLive settingsStore) : base(settingsStore)
    {
      mySettingsStore = settingsStore;
    }

    public void SetBinding<TKey, TEntry>(Lifetime lifetime, Expression<Func<TKey, TEntry>> entry, IProperty<TEntry> property) =>
      PropertyBinding.CreateBidirectional(lifetime, mySettingsStore.GetValueProperty(lifetime, entry), property);
  }
}
