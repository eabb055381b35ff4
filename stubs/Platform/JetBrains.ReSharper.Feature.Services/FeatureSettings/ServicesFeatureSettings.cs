// Stand-in for the IDE's feature settings
// (JetBrains.ReSharper.Feature.Services.FeatureSettings.ServicesFeatureSettings): settings a product may override.
// Plain: each is read from the settings as given.
using System;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure;

namespace JetBrains.ReSharper.Feature.Services.FeatureSettings
{
  public class ServicesFeatureSettings
  {
    private static readonly ServicesFeatureSettings ourInstance = new ServicesFeatureSettings();

    public static ServicesFeatureSettings GetInstance() => ourInstance;

    public LookupListSorting GetLookupListSorting(Func<LookupListSorting> readSetting) => readSetting();
  }
}
