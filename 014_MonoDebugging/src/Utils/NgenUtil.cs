/*
 * Maps an NGen native image file name back to its IL assembly name by removing the ".ni" that
 * comes before the extension.
 */
using System.IO;
using JetBrains.Annotations;
using JetBrains.Util;

namespace Mono.Debugging.Utils
{
  public class NgenUtil
  {
    public static string GetOrdinaryAssemblyNameFromNGen(string ngenName)
    {
      string extension = Path.GetExtension(ngenName);
      if (extension == null)
        return ngenName;
      // For "mscorlib.ni.dll" the suffix is ".ni.dll" and the result is "mscorlib.dll". A name
      // without that exact, case-sensitive suffix comes back unchanged.
      string ngenExtension = ".ni" + extension;
      if (!ngenName.EndsWith(ngenExtension))
        return ngenName;
      string extensionlessFilename = ngenName.Substring(0, ngenName.Length - ngenExtension.Length);
      return extensionlessFilename + extension;
    }

    [NotNull]
    public static FileSystemPath GetOrdinaryAssemblyNameFromNGen([NotNull] FileSystemPath ngenName)
    {
      return FileSystemPath.TryParse(GetOrdinaryAssemblyNameFromNGen(ngenName.FullPath));
    }
  }
}
