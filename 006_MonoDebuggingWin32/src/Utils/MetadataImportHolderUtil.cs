/*
 * Builds a metadata import holder for a module and never returns null. It first tries the live
 * IMetaDataImport obtained from the module. If that throws, it logs a warning and falls back to
 * the supplied metadata bytes, and failing that to the empty holder.
 */
using System;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.SymReaders;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace Mono.Debugging.Win32.Utils
{
  public static class MetadataImportHolderUtil
  {
    [NotNull]
    public static IMetadataImportHolder CreateMetadataImportHolderSafe([NotNull] Lifetime lifetime,
      [NotNull] ICorDebugModule module,
      [CanBeNull] DebuggerModuleMetadata metadata,
      [CanBeNull] ILogger logger)
    {
      try
      {
        var metadataInterface = module.GetMetadataInterface<IMetaDataImport>();
        // The assembly's Mvid is passed when known; Guid.Empty is used when metadata or its
        // assembly is missing.
        return new MetadataImportHolder(lifetime, metadataInterface, metadata?.MetadataAssembly?.Mvid ?? Guid.Empty);
      }
      catch (Exception e)
      {
        logger?.Warn(e, "Failed to get IMetadataImport from ICorDebugModule. Module name = " + module.GetName());
      }

      if (metadata != null)
        return MetadataImportHolder.Create(lifetime, metadata.Bytes, metadata.IsFullAssembly);

      logger?.Warn("Could not create module metadata interface");
      return MetadataImportHolder.Empty;
    }
  }
}
