// Stand-in for the IDE platform's settings (JetBrains.Application.Settings.BindToContextFlags).
using System;

namespace JetBrains.Application.Settings
{
  [Flags]
  public enum BindToContextFlags
  {
    Normal = 0,
    NeverAddUseMount = 1
  }
}
