// Stand-in for the IDE platform's settings (JetBrains.Application.Settings.SettingsIndexedKeyAttribute): marks a
// settings key whose entries are indexed.
using System;

namespace JetBrains.Application.Settings
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SettingsIndexedKeyAttribute : Attribute
  {
    public SettingsIndexedKeyAttribute(Type parent, string description, Type indexType)
    {
    }
  }
}
