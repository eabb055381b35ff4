// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.Pinvoke.CoreClrDebugFiles): where the
// .NET Core debugging shim (dbgshim) that matches a target runtime lies; the IDE hands it in.
using JetBrains.Util;

namespace JetBrains.Debugger.CorApi.Pinvoke
{
  public class CoreClrDebugFiles
  {
    public CoreClrDebugFiles(FileSystemPath dbgShimLibrary)
    {
      DbgShimLibrary = dbgShimLibrary;
    }

    public FileSystemPath DbgShimLibrary { get; }
  }
}
