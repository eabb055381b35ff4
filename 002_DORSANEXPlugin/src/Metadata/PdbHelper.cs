/*
 * Finds a PDB for an assembly. A sibling file with the .pdb extension wins. Otherwise the
 * assembly's debug entries are scanned. An entry naming an absolute, existing PDB whose own debug
 * info equals the entry is returned. An entry with no PDB name but CODEVIEW type returns the
 * assembly path itself. Failing all of these, the result is Empty.
 */
using JetBrains.Metadata.Debug.Pdb;
using JetBrains.Util;

namespace DORSANEX.Plugin.Metadata
{
  public static class PdbHelper
  {
    public static FileSystemPath TryGetPdbFilePath(FileSystemPath assemblyPath)
    {
      var pdbPath = assemblyPath.ChangeExtension(".pdb");
      if (pdbPath.ExistsFile)
        return pdbPath;

      var pdbFiles = PdbUtils.GetDebugInfos(assemblyPath);
      foreach (var debugInfo in pdbFiles) {
        if (!string.IsNullOrEmpty(debugInfo.PdbFile)) {
          pdbPath = FileSystemPath.TryParse(debugInfo.PdbFile);
          // A named PDB that fails a check moves on to the next entry without reaching the
          // CODEVIEW test.
          if (!pdbPath.IsAbsolute || !pdbPath.ExistsFile)
            continue;

          var info = PdbUtils.TryGetPdbDebugInfo(pdbPath);
          if (info == null || !info.Equals(debugInfo))
            continue;

          return pdbPath;
        }
        
        if (debugInfo.Type == JetBrains.Metadata.Utils.PE.Directories.DebugInfoType.CODEVIEW) {
          return assemblyPath;
        }
      }

      return FileSystemPath.Empty;
    }
  }
}
