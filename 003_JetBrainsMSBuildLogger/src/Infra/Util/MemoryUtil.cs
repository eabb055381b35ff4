/*
 * Copies bytes from unmanaged memory into a managed array, and zeroes unmanaged memory one byte at
 * a time.
 */
using System;
using System.Runtime.InteropServices;

namespace JetBrains.MSBuild.Logger.Infra.Util
{
  internal static class MemoryUtil
  {
    internal static unsafe void CopyMemory(void* source, byte[] destination, uint offset, uint cb)
    {
      // The checked casts throw OverflowException for an offset or count above int.MaxValue,
      // instead of passing negative values on to Marshal.Copy.
      Marshal.Copy((IntPtr) source, destination, checked((int) offset), checked((int) cb));
    }

    internal static unsafe void ZeroMemory(void* destination, uint cb)
    {
      for (var i = 0u; i < cb; i++)
        ((byte*) destination)[i] = 0;
    }
  }
}
