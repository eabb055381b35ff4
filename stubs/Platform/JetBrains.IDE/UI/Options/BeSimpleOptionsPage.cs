// Stand-in for the IDE's options pages (JetBrains.IDE.UI.Options.BeSimpleOptionsPage): a page of controls that the
// front end shows in its settings dialog, found by its keywords. Plain: it keeps its controls and keywords.
using System.Collections.Generic;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.IDE.UI.Options
{
  public class BeSimpleOptionsPage
  {
    public BeSimpleOptionsPage(Lifetime lifetime, OptionsSettingsSmartContext optionsSettingsSmartContext)
    {
      Lifetime = lifetime;
      OptionsSettingsSmartContext = optionsSettingsSmartContext;
    }

    public Lifetime Lifetime { get; }
    public OptionsSettingsSmartContext OptionsSettingsSmartContext { get; }
    public List<BeControl> Controls { get; } = new List<BeControl>();
    public List<string> Keywords { get; } = new List<string>();

    public void AddControl(BeControl control) => Controls.Add(control);

    public void AddKeyword(string keyword) => Keywords.Add(keyword);
  }
}
