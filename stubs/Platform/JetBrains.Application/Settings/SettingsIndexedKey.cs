// Stand-in for the IDE platform's settings (JetBrains.Application.Settings.SettingsIndexedKey): a settings key that
// holds a set of entries, each under an index.
using System;

namespace JetBrains.Application.Settings
{
  public class SettingsIndexedKey : SettingsKey
  {
    public SettingsIndexedKey(Type keyType) : base(keyType)
    {
    }
  }
}
