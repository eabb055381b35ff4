// Stand-in for the maker's utility library (JetBrains.Util.Interop.LpwstrHelper): reads a UTF-16 string from a
// COM call of the "(buffer size, out needed size, buffer)" shape, first asking the size, then the text.
using System;
using System.Runtime.InteropServices;
using JetBrains.UI.Interop;

namespace JetBrains.Util.Interop
{
  public static class LpwstrHelper
  {
    public delegate int GetStringDelegate(uint cchString, out uint pcchString, IntPtr szString);

    /// <summary>
    /// With exactLength the reported count is the string's own length; otherwise it may include a closing
    /// null, which is dropped.
    /// </summary>
    public static string GetString(GetStringDelegate getString, string errorMessage, bool exactLength = false)
    {
      getString(0, out var needed, IntPtr.Zero).AssertSucceeded(errorMessage);
      var buffer = Marshal.AllocHGlobal(((int) needed + 1) * 2);
      try
      {
        getString(needed, out var length, buffer).AssertSucceeded(errorMessage);
        var text = Marshal.PtrToStringUni(buffer, (int) Math.Min(length, needed));
        return exactLength ? text : text.TrimEnd('\0');
      }
      finally
      {
        Marshal.FreeHGlobal(buffer);
      }
    }
  }
}
