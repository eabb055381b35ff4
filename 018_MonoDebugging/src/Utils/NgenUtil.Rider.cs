/*
 * Adapts the string-based NGEN name conversion to FileSystemPath, parsing the converted string
 * back into a path.
 */
using JetBrains.Util;

namespace Mono.Debugging.Utils
{
  public partial class NgenUtil
  {
    public static FileSystemPath GetOrdinaryAssemblyNameFromNGen(FileSystemPath ngenName)
    {
      string ordinaryPath = GetOrdinaryAssemblyNameFromNGen(ngenName.FullPath);
      return FileSystemPath.TryParse(ordinaryPath);
    }
  }
}
