// Stand-in for the maker's Windows API interop library (JetBrains.Interop.WinApi.Macros): the low and high words of
// a message parameter.
using System;

namespace JetBrains.Interop.WinApi
{
  public static class Macros
  {
    public static ushort LOWORD(uint value) => (ushort) (value & 0xFFFF);
    public static ushort HIWORD(uint value) => (ushort) ((value >> 16) & 0xFFFF);
    public static ushort LOWORD(IntPtr value) => LOWORD(unchecked((uint) value.ToInt64()));
    public static ushort HIWORD(IntPtr value) => HIWORD(unchecked((uint) value.ToInt64()));
  }
}
