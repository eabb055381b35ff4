/*
 * Finds the PDB for an assembly. It first looks for a .pdb beside the assembly, then tries each
 * PDB path recorded in the assembly's debug infos, and returns FileSystemPath.Empty when none of
 * these exists on disk.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Debug.Pdb;
using JetBrains.Util;

namespace Debugger.Common.Utils
{
  public static class PdbUtil
  {
    [NotNull] 
    public static FileSystemPath ResolvePdb([NotNull] this FileSystemPath assemblyPath)
    {
      var pdb = assemblyPath.ChangeExtension("pdb");
      if (pdb.ExistsFile) 
        return pdb;
      var infos = PdbUtils.GetDebugInfosThrow(assemblyPath);
      foreach (var debugInfo in infos)
      {
        if (debugInfo.PdbFile == null)
          continue;
        pdb = FileSystemPath.TryParse(debugInfo.PdbFile);
        if (pdb.IsEmpty)
          continue;
        // Relative recorded paths are resolved against the assembly's folder. Drive-root-relative
        // ones stay as they are and then fail the IsAbsolute test below.
        if (!pdb.IsAbsolute && !pdb.IsRelativeToDriveRoot())
          pdb = pdb.MakeAbsoluteBasedOn(assemblyPath.Directory);
        if (pdb.IsValidOnCurrentOS && pdb.IsAbsolute && pdb.ExistsFile)
          return pdb;
      }
      return FileSystemPath.Empty;
    }
  }
}
