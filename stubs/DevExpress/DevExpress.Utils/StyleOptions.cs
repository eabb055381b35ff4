// Stand-in for DevExpress Utils (DevExpress.Utils.StyleOptions): which settings of a style are in use.
using System;

namespace DevExpress.Utils
{
  [Flags]
  public enum StyleOptions
  {
    None = 0,
    UseHorzAlignment = 1,
    UseVertAlignment = 2,
    WordWrap = 4
  }
}
