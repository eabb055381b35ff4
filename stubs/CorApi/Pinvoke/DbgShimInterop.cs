// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.Pinvoke.DbgShimInterop): the exports
// of the .NET Core debugging shim (dbgshim), loaded from the given file for the lifetime's length.
using System;
using System.Runtime.InteropServices;
using System.Text;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Interop;

namespace JetBrains.Debugger.CorApi.Pinvoke
{
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  public unsafe delegate int CLRCreateInstanceDelegate(Guid* clsid, Guid* riid, void** ppInterface);

  [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
  public delegate int CreateProcessForLaunchDelegate(string commandLine, bool suspendProcess, IntPtr environment,
    string currentDirectory, out uint processId, out IntPtr resumeHandle);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  public delegate int ResumeProcessDelegate(IntPtr resumeHandle);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  public delegate int CloseResumeHandleDelegate(IntPtr resumeHandle);

  /// <summary>Called by dbgshim once the runtime has started in the process, with its ICorDebug.</summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  public delegate void RuntimeStartupCallback(IntPtr pCordb, IntPtr parameter, int hr);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  public delegate int RegisterForRuntimeStartupDelegate(uint processId, RuntimeStartupCallback callback, IntPtr parameter, out IntPtr unregisterToken);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  public delegate int UnregisterForRuntimeStartupDelegate(IntPtr unregisterToken);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  public delegate int EnumerateCLRsDelegate(uint processId, out IntPtr handleArray, out IntPtr stringArray, out uint arrayLength);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  public delegate int CloseCLREnumerationDelegate(IntPtr handleArray, IntPtr stringArray, uint arrayLength);

  [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
  public delegate int CreateVersionStringFromModuleDelegate(uint processId, string moduleName, StringBuilder buffer, uint bufferSize, out uint length);

  [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
  public delegate int CreateDebuggingInterfaceFromVersionDelegate(string versionString, out IntPtr pCordb);

  public class DbgShimInterop
  {
    public DbgShimInterop(Lifetime lifetime, FileSystemPath dbgShimPath)
    {
      var dll = NativeDllsLoader.LoadDllExact(lifetime, dbgShimPath);
      CLRCreateInstance = dll.ImportFunction<CLRCreateInstanceDelegate>("CLRCreateInstance");
      CreateProcessForLaunch = dll.ImportFunction<CreateProcessForLaunchDelegate>("CreateProcessForLaunch");
      ResumeProcess = dll.ImportFunction<ResumeProcessDelegate>("ResumeProcess");
      CloseResumeHandle = dll.ImportFunction<CloseResumeHandleDelegate>("CloseResumeHandle");
      RegisterForRuntimeStartup = dll.ImportFunction<RegisterForRuntimeStartupDelegate>("RegisterForRuntimeStartup");
      UnregisterForRuntimeStartup = dll.ImportFunction<UnregisterForRuntimeStartupDelegate>("UnregisterForRuntimeStartup");
      EnumerateCLRs = dll.ImportFunction<EnumerateCLRsDelegate>("EnumerateCLRs");
      CloseCLREnumeration = dll.ImportFunction<CloseCLREnumerationDelegate>("CloseCLREnumeration");
      CreateVersionStringFromModule = dll.ImportFunction<CreateVersionStringFromModuleDelegate>("CreateVersionStringFromModule");
      CreateDebuggingInterfaceFromVersion = dll.ImportFunction<CreateDebuggingInterfaceFromVersionDelegate>("CreateDebuggingInterfaceFromVersion");
    }

    public CLRCreateInstanceDelegate CLRCreateInstance { get; }
    public CreateProcessForLaunchDelegate CreateProcessForLaunch { get; }
    public ResumeProcessDelegate ResumeProcess { get; }
    public CloseResumeHandleDelegate CloseResumeHandle { get; }
    public RegisterForRuntimeStartupDelegate RegisterForRuntimeStartup { get; }
    public UnregisterForRuntimeStartupDelegate UnregisterForRuntimeStartup { get; }
    public EnumerateCLRsDelegate EnumerateCLRs { get; }
    public CloseCLREnumerationDelegate CloseCLREnumeration { get; }
    public CreateVersionStringFromModuleDelegate CreateVersionStringFromModule { get; }
    public CreateDebuggingInterfaceFromVersionDelegate CreateDebuggingInterfaceFromVersion { get; }
  }
}
