// Stand-in for the IDE platform's settings (JetBrains.Application.Settings.SettingsSchema): the keys a store knows, by
// their classes.
namespace JetBrains.Application.Settings
{
  public class SettingsSchema
  {
    public SettingsKey GetKey<TKey>() =>
      typeof(TKey).IsDefined(typeof(SettingsIndexedKeyAttribute), false) ? new SettingsIndexedKey(typeof(TKey)) : new SettingsKey(typeof(TKey));
  }
}
