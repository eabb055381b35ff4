/*
 * Locates and reads a module's PDB, mapping method tokens to sequence points and document indexes
 * to documents. The given path is used if it is absolute and exists. Otherwise the same file name
 * next to the module is tried, then PdbHelper's lookup when the module path is absolute. If no PDB
 * is read, both maps are empty.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Debug;
using JetBrains.Metadata.Debug.Pdb;
using JetBrains.Util;

namespace DORSANEX.Plugin.Metadata {
  public class ModulePdb : IModulePdb {
    private readonly Dictionary<MetadataToken, SequencePoint[]> myMethodsMap;
    private readonly Dictionary<int, Model.Document> myDocumentsMap;

    public ModulePdb(FileSystemPath moduleIlPath, FileSystemPath managedPdbBuildPath) {
      if (!managedPdbBuildPath.IsAbsolute || !managedPdbBuildPath.ExistsFile) {
        // An empty path skips the attempt next to the module.
        if (!managedPdbBuildPath.IsEmpty) {
          managedPdbBuildPath = moduleIlPath.Directory / managedPdbBuildPath.Name;
        }

        if (!managedPdbBuildPath.IsAbsolute || !managedPdbBuildPath.ExistsFile) {
          managedPdbBuildPath = moduleIlPath.IsAbsolute ? PdbHelper.TryGetPdbFilePath(moduleIlPath) : FileSystemPath.Empty;
        }
      }

      if (!managedPdbBuildPath.IsEmpty) {
        // A null result or null debug data falls through to the empty maps below.
        var debugPdb = PdbReader.ReadPdb(managedPdbBuildPath, PdbParseLevel.SequencePoints)?.DebugData;
        
        if (debugPdb != null) {
          myMethodsMap = debugPdb.Methods.ToDictionary(f => f.Token, f => f.SequencePoints.ToArray());
          myDocumentsMap = debugPdb.Documents.ToDictionary(f => f.Index, f => new Model.Document(f.URL, f.ChecksumAlgorithmId, f.Checksum));
          
          return;
        }
      }

      myMethodsMap = new Dictionary<MetadataToken, SequencePoint[]>();
      myDocumentsMap = new Dictionary<int, Model.Document>();
    }

    public Model.Document GetDebugDocument(int index) {
      // An unknown index throws KeyNotFoundException, and with no PDB every index does.
      return myDocumentsMap[index];
    }


    public SequencePoint[] GetSequencePoints(MetadataToken methodToken) {
      if (!myMethodsMap.TryGetValue(methodToken, out var result)) {
        // An unknown token gives an empty array, never null.
        return new SequencePoint[0];
      }

      return result;
    }
  }
}
