/*
 * Describes a module reported by a load event. When the IL path is absolute and exists, its MVID
 * is read and the metadata access is released immediately. On failure, or when no file is there,
 * Module gets Guid.Empty and IsIlAvailable stays false. A ModulePdb is always built from the
 * module path and the build PDB path. Methods and IlHashCache start empty and are not filled here.
 */
using System;
using System.Collections.Generic;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Implementation.Inspector;
using DORSANEX.Plugin.Model;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Access.ILReader;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Module = DORSANEX.Plugin.Model.Module;

namespace DORSANEX.Plugin.Metadata {
  public class RuntimeModule {
    /// <summary>
    /// Entries from this class are logged under the StackframeResolver logger.
    /// </summary>
    private static readonly ILogger ourLogger = Logger.GetLogger(typeof(StackframeResolver));

    public readonly List<RuntimeMethod> Methods = new List<RuntimeMethod>();

    public RuntimeModule(ModuleLoad moduleLoad) {
      var path = FileSystemPath.Parse(moduleLoad.IlPath);
      if (path.IsAbsolute && path.ExistsFile) {
        try {
          var metadataAccess = ILReaderMetadataProvider.Instance.GetFromFile(path, null);
          Module = new Module(metadataAccess.Mvid, path);
          ILReaderMetadataProvider.Instance.DisposeMetadataAccess(metadataAccess);

          IsIlAvailable = true;
        }
        catch (Exception e) {
          ourLogger.Warn(e, ExceptionOrigin.External, $"can't read mvid for {path}");
        }
      }

      // This also covers a path that is relative or missing, where no read was attempted.
      if (!IsIlAvailable) {
        Module = new Module(Guid.Empty, path);
      }

      ModulePdb = new ModulePdb(path, FileSystemPath.Parse(moduleLoad.ManagedPdbBuildPath));
    }

    public Dictionary<MetadataToken, long> IlHashCache { get; } = new Dictionary<MetadataToken, long>();

    public IModulePdb ModulePdb { get; }

    public Module Module { get; }
    public bool IsIlAvailable { get; }
  }
}
