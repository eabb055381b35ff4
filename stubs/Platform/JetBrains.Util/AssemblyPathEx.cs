// Stand-in for the maker's utility library (the assembly-path extension of JetBrains.Util): the file an assembly
// was loaded from.
using System.Reflection;

namespace JetBrains.Util
{
  public static class AssemblyPathEx
  {
    public static FileSystemPath GetPath(this Assembly assembly) => FileSystemPath.Parse(assembly.Location);
  }
}
