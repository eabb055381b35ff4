// Stand-in for the maker's utility library (JetBrains.Util.CompanySpecificFolderLocations): the maker's folders
// on this machine.
using System.IO;

namespace JetBrains.Util
{
  public static class CompanySpecificFolderLocations
  {
    /// <summary>The maker's folder under the user's temporary folder (created on use).</summary>
    public static FileSystemPath TempFolder => FileSystemPath.Parse(Path.GetTempPath()).Combine("JetBrains");
  }
}
