// Stand-in for the IDE platform's settings (JetBrains.Application.Settings.SettingsStorageMountPointFlags).
using System;

namespace JetBrains.Application.Settings
{
  [Flags]
  public enum SettingsStorageMountPointFlags
  {
    NONE = 0,
    ADDABLE = 1
  }
}
