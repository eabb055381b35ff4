// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop.Impl.CorDebugDataTargetImpl):
// the data target that lets the debugging services read a dump through a ClrMD data reader.
using System;
using Microsoft.Diagnostics.Runtime;

namespace JetBrains.Debugger.CorApi.ComInterop.Impl
{
  public class CorDebugDataTargetImpl : ICorDebugDataTarget
  {
    private const int E_FAIL = unchecked((int) 0x80004005);
    private readonly IDataReader myReader;

    public CorDebugDataTargetImpl(IDataReader reader)
    {
      myReader = reader;
    }

    public int GetPlatform(out CorDebugPlatform pTargetPlatform)
    {
      switch (myReader.GetArchitecture())
      {
        case Architecture.X86:
          pTargetPlatform = CorDebugPlatform.CORDB_PLATFORM_WINDOWS_X86;
          return 0;
        case Architecture.Amd64:
          pTargetPlatform = CorDebugPlatform.CORDB_PLATFORM_WINDOWS_AMD64;
          return 0;
        case Architecture.Arm:
          pTargetPlatform = CorDebugPlatform.CORDB_PLATFORM_WINDOWS_ARM;
          return 0;
        default:
          pTargetPlatform = default;
          return E_FAIL;
      }
    }

    public int ReadVirtual(ulong address, IntPtr pBuffer, uint bytesRequested, out uint pBytesRead)
    {
      var success = myReader.ReadMemory(address, pBuffer, (int) bytesRequested, out var read);
      pBytesRead = (uint) Math.Max(read, 0);
      return success ? 0 : E_FAIL;
    }

    public int GetThreadContext(uint dwThreadId, uint contextFlags, uint contextSize, IntPtr pContext)
    {
      return myReader.GetThreadContext(dwThreadId, contextFlags, contextSize, pContext) ? 0 : E_FAIL;
    }
  }
}
