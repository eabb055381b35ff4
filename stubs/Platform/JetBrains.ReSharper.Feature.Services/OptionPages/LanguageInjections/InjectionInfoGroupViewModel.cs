// Stand-in for the IDE's language injection options
// (JetBrains.ReSharper.Feature.Services.OptionPages.LanguageInjections.InjectionInfoGroupViewModel): the rows of the
// providers of one language.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Feature.Services.OptionPages.LanguageInjections
{
  public class InjectionInfoGroupViewModel
  {
    public InjectionInfoGroupViewModel(string groupName, List<InjectionInfoViewModel> items)
    {
      GroupName = groupName;
      Items = items;
    }

    public string GroupName { get; }
    public List<InjectionInfoViewModel> Items { get; }
  }
}
