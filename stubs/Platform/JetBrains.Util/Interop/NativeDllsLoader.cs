// Stand-in for the maker's utility library (JetBrains.Util.Interop.NativeDllsLoader): loads a native library
// from an exact path for as long as a lifetime lives (LoadLibraryEx/FreeLibrary on Windows, dlopen/dlclose
// elsewhere) and looks up its exports.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using JetBrains.Lifetimes;

namespace JetBrains.Util.Interop
{
  public sealed class NativeDll
  {
    private readonly IntPtr myHandle;

    internal NativeDll(FileSystemPath path, IntPtr handle)
    {
      Path = path;
      myHandle = handle;
    }

    public FileSystemPath Path { get; }

    /// <summary>The module handle (HMODULE, or the dlopen handle).</summary>
    public unsafe void* Handle => (void*) myHandle;

    /// <summary>The exported function as a delegate; throws when the library has no such export.</summary>
    public TDelegate ImportFunction<TDelegate>(string name) where TDelegate : Delegate
    {
      var address = PlatformUtil.IsRunningUnderWindows ? NativeDllsLoader.GetProcAddress(myHandle, name) : NativeDllsLoader.dlsym(myHandle, name);
      if (address == IntPtr.Zero)
        throw new EntryPointNotFoundException($"{name} is not exported by {Path}");
      return (TDelegate) Marshal.GetDelegateForFunctionPointer(address, typeof(TDelegate));
    }
  }

  public static class NativeDllsLoader
  {
    public static NativeDll LoadDllExact(Lifetime lifetime, FileSystemPath path)
    {
      const int loadWithAlteredSearchPath = 0x8;
      const int rtldNow = 2;
      var handle = PlatformUtil.IsRunningUnderWindows ? LoadLibraryEx(path.FullPath, IntPtr.Zero, loadWithAlteredSearchPath) : dlopen(path.FullPath, rtldNow);
      if (handle == IntPtr.Zero)
        throw PlatformUtil.IsRunningUnderWindows ? (Exception) new Win32Exception() : new DllNotFoundException($"Could not load {path}: {Marshal.PtrToStringAnsi(dlerror())}");
      lifetime.OnTermination(() =>
      {
        if (PlatformUtil.IsRunningUnderWindows) FreeLibrary(handle);
        else dlclose(handle);
      });
      return new NativeDll(path, handle);
    }

    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, int flags);

    [DllImport("kernel32", SetLastError = true)]
    private static extern bool FreeLibrary(IntPtr module);

    [DllImport("kernel32", CharSet = CharSet.Ansi)]
    internal static extern IntPtr GetProcAddress(IntPtr module, string name);

    [DllImport("libdl.so.2")]
    private static extern IntPtr dlopen(string fileName, int flags);

    [DllImport("libdl.so.2")]
    private static extern int dlclose(IntPtr handle);

    [DllImport("libdl.so.2")]
    internal static extern IntPtr dlsym(IntPtr handle, string name);

    [DllImport("libdl.so.2")]
    private static extern IntPtr dlerror();
  }
}
