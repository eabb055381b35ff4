// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.Pinvoke.MscordbiInterop): the export of
// the CoreCLR debugging services (mscordbi) that creates an ICorDebug for a process, loaded for the lifetime.
using System.Runtime.InteropServices;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Interop;

namespace JetBrains.Debugger.CorApi.Pinvoke
{
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  public unsafe delegate int CoreCLRCreateCordbObjectDelegate(uint iDebuggerVersion, uint pid, void* hmodTargetCLR, void** ppCordb);

  public class MscordbiInterop
  {
    public MscordbiInterop(Lifetime lifetime, FileSystemPath mscordbiPath)
    {
      CoreCLRCreateCordbObject = NativeDllsLoader.LoadDllExact(lifetime, mscordbiPath).ImportFunction<CoreCLRCreateCordbObjectDelegate>("CoreCLRCreateCordbObject");
    }

    public CoreCLRCreateCordbObjectDelegate CoreCLRCreateCordbObject { get; }
  }
}
