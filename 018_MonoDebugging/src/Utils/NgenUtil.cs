using System.IO;

namespace Mono.Debugging.Utils
{
  public partial class NgenUtil
  {
    // the actual ni.exe naming in NGEN can change with versions, so we should track these changes
    public static string GetOrdinaryAssemblyNameFromNGen(string ngenName)
    {
      string ext = Path.GetExtension(ngenName);
      if (ext == null) 
        return ngenName;
      // Only a name ending in ".ni" plus its own extension is rewritten; a name without that
      // suffix comes back unchanged.
      string ngenPart = ".ni" + ext;
      if (!ngenName.EndsWith(ngenPart)) return ngenName;
      // Example: "System.ni.dll" has extension ".dll", so the suffix ".ni.dll" is removed and
      // ".dll" is added back, giving "System.dll".
      var oldPart = ngenName.Substring(0, ngenName.Length - ngenPart.Length);
      return oldPart + ext;
    }
  }
}
