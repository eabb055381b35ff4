/*
 * Returns a directory path for CoreCLR binaries, chosen by process id.
 */
using JetBrains.Util;

namespace Mono.Debugging.Win32.Utils
{
  public interface ICoreClrBinariesLocator
  {
    FileSystemPath GetCoreClrBinariesDirectoryForProcess(int processId);
  }
}
