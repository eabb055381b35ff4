// Stand-in for the IDE platform's settings (JetBrains.Application.Settings.SettingsKey): a settings key class as the
// schema knows it.
using System;

namespace JetBrains.Application.Settings
{
  public class SettingsKey
  {
    public SettingsKey(Type keyType)
    {
      KeyType = keyType;
    }

    public Type KeyType { get; }

    public override bool Equals(object obj) => obj is SettingsKey other && other.KeyType == KeyType;
    public override int GetHashCode() => KeyType.GetHashCode();
    public override string ToString() => KeyType.Name;
  }
}
