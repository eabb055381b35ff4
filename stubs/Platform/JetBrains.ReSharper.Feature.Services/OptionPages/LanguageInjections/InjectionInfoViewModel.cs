// Stand-in for the IDE's language injection options
// (JetBrains.ReSharper.Feature.Services.OptionPages.LanguageInjections.InjectionInfoViewModel): a provider's row:
// checking it switches the provider on or off.
using System.ComponentModel;

namespace JetBrains.ReSharper.Feature.Services.OptionPages.LanguageInjections
{
  public class InjectionInfoViewModel : INotifyPropertyChanged
  {
    public InjectionInfoViewModel(InjectionInfo injectionInfo, string summary, string description, string providedLanguageID)
    {
      InjectionInfo = injectionInfo;
      Summary = summary;
      Description = description;
      ProvidedLanguageID = providedLanguageID;
    }

    public InjectionInfo InjectionInfo { get; }
    public string Summary { get; }
    public string Description { get; }
    public string ProvidedLanguageID { get; }

    public bool IsChecked
    {
      get => InjectionInfo.IsEnabled;
      set
      {
        if (InjectionInfo.IsEnabled == value) return;
        InjectionInfo.IsEnabled = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
