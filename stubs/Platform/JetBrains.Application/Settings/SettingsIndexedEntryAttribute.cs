// Stand-in for the IDE platform's settings schema (JetBrains.Application.Settings.SettingsIndexedEntryAttribute): an
// entry holding a value per index (an IIndexedEntry field). Plain marker: the stand-in store keeps no indexed values.
using System;

namespace JetBrains.Application.Settings
{
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class SettingsIndexedEntryAttribute : Attribute
  {
    public SettingsIndexedEntryAttribute(string description)
    {
    }
  }
}
