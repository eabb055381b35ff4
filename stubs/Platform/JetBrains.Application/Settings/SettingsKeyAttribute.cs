// Stand-in for the IDE platform's settings schema (JetBrains.Application.Settings.SettingsKeyAttribute): marks a class
// whose fields are settings entries, under a parent key. Plain marker.
using System;

namespace JetBrains.Application.Settings
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SettingsKeyAttribute : Attribute
  {
    public SettingsKeyAttribute(Type parent, string description)
    {
      Parent = parent;
      Description = description;
    }

    public Type Parent { get; }
    public string Description { get; }
    public string KeyNameOverride { get; set; }
  }
}
