// Stand-in for the maker's utility library (JetBrains.Util.CompanySpecificFolderLocations): the maker's folders
// on this machine.
using System;
using System.IO;

namespace JetBrains.Util
{
  public static class CompanySpecificFolderLocations
  {
    /// <summary>The maker's folder under the user's local application data.</summary>
    public static FileSystemPath LocalAppdata => FileSystemPath.Parse(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify)).Combine("JetBrains");

    /// <summary>The maker's folder under the user's temporary folder (created on use).</summary>
    public static FileSystemPath TempFolder => FileSystemPath.Parse(Path.GetTempPath()).Combine("JetBrains");
  }
}
