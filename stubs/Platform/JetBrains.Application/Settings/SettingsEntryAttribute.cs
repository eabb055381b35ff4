// Stand-in for the IDE platform's settings schema (JetBrains.Application.Settings.SettingsEntryAttribute): a settings
// entry and its default value, which the settings store gives until a value is set.
using System;

namespace JetBrains.Application.Settings
{
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class SettingsEntryAttribute : Attribute
  {
    public SettingsEntryAttribute(object defaultValue, string description)
    {
      DefaultValue = defaultValue;
      Description = description;
    }

    public object DefaultValue { get; }
    public string Description { get; }
  }
}
