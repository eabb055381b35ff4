/*
 * Win32 sentinels: an INFINITE wait timeout, and INVALID_HANDLE_VALUE, which handle results are
 * compared against.
 */
using System;

namespace JetBrains.MSBuild.Logger.Infra.Util
{
  internal static class WinDef
  {
    internal static readonly uint INFINITE = uint.MaxValue;

    // `(HANDLE)(LONG_PTR)-1` -- copied from the WinDef.
    internal static readonly unsafe void* INVALID_HANDLE_VALUE = (void*) new IntPtr(-1);
  }
}
