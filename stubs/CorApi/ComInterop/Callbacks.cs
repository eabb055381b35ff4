// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): the interfaces that the
// debugger implements and hands to the runtime (managed callback, data target, library provider).
using System;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  /// <summary>Receives the runtime's debug events; see Eventing.CorManagedCallback.</summary>
  public interface ICorDebugManagedCallback
  {
  }

  /// <summary>Gives the debugging services read access to a target, such as a dump.</summary>
  public interface ICorDebugDataTarget
  {
    int GetPlatform(out CorDebugPlatform pTargetPlatform);
    int ReadVirtual(ulong address, IntPtr pBuffer, uint bytesRequested, out uint pBytesRead);
    int GetThreadContext(uint dwThreadId, uint contextFlags, uint contextSize, IntPtr pContext);
  }

  /// <summary>Loads the debugging libraries (mscordbi, DAC) that match a target runtime.</summary>
  public interface ICLRDebuggingLibraryProvider
  {
    unsafe int ProvideLibrary(string pwszFileName, uint dwTimestamp, uint dwSizeOfImage, void** phModule);
  }
}
