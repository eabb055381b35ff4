// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop.Impl.CorDebugDataTargetImpl):
// the data target that lets the debugging services read a dump through a ClrMD data reader. Plain: no debugging
// services stand behind the stand-in to read through it.
using Microsoft.Diagnostics.Runtime;

namespace JetBrains.Debugger.CorApi.ComInterop.Impl
{
  public class CorDebugDataTargetImpl : ICorDebugDataTarget
  {
    public CorDebugDataTargetImpl(IDataReader reader)
    {
    }
  }
}
