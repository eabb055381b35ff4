// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.Pinvoke.MscoreeDll): the .NET Framework
// shim's CLRCreateInstance export (Windows only; elsewhere the call fails with DllNotFoundException).
using System;
using System.Runtime.InteropServices;

namespace JetBrains.Debugger.CorApi.Pinvoke
{
  public static class MscoreeDll
  {
    [DllImport("mscoree.dll")]
    public static extern unsafe int CLRCreateInstance(Guid* clsid, Guid* riid, void** ppInterface);
  }
}
