using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;

namespace Mono.Debugging.Win32.Utils
{
  public static class AsyncUtils
  {
    /// <summary>
    /// The IL offset of the await a suspended state machine waits at: its state numbers the awaits from 0, as the
    /// yield offsets of the method's stepping information list them. A state outside them gives the method's start.
    /// </summary>
    public static int GetAwaitILOffset(int state, [NotNull] AsyncMethodSteppingInformationData asyncData, [NotNull] ICorDebugCode moveNextCode)
    {
      if (state < 0 || state >= asyncData.YieldOffsets.Length) return 0;
      moveNextCode.GetSize(out var size);
      var offset = asyncData.YieldOffsets[state];
      return size == 0 || offset < size ? offset : 0;
    }
  }
}
