/*
 * Creates PDB-backed symbol readers from an assembly path, a PDB file path or raw PDB bytes. Each
 * entry point rejects symbol kinds it cannot read, parses the debug data, wraps it in a
 * ManagedPdbSymbolReader and hands it to ToSymbolsData, which ties the reader's disposal to the
 * caller's lifetime. Any exception is logged and turned into a null result, as is missing or
 * unreadable data.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Metadata.Debug.Pdb;
using JetBrains.Metadata.Utils.PE.Directories;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.ManagedSymbols.PdbSymbols;
using Debugger.Common.PathResolution;
using Debugger.Common.Utils;
using JetBrains.Lifetimes;

namespace Debugger.Common.SymReaders;

public class SymManagedReaderFactory : IManagedSymbolReaderFactory
{
  [NotNull]
  private readonly ILogger myLogger = Logger.GetLogger<SymManagedReaderFactory>();
  private readonly Lifetime myLifetime;

  public SymManagedReaderFactory(Lifetime lifetime)
  {
    myLifetime = lifetime;
  }

  /// <summary>
  /// Prefers a PDB file that ResolvePdb finds for the assembly, read with line and custom debug
  /// information; when none exists, debug data embedded in the assembly image is read instead.
  /// </summary>
  public SymbolsData CreateManagedSymbolReaderForAssembly(Lifetime lifetime, FileSystemPath assemblyPath, DebugSymbolsKind symbolsKind, IMetadataImportHolder metadataImportHolder, IPathResolutionManager pathConverter)
  {
    // Neither no symbols nor Mono's own format give a reader here; any other kind returns null at once.
    if (!IsPdbKind(symbolsKind))
      return null;

    try
    {
      // Reject relative paths or invalid paths on the current OS
      if (assemblyPath.IsEmpty || !assemblyPath.IsAbsolute || !assemblyPath.IsValidOnCurrentOS || !assemblyPath.ExistsFile)
        return null;
      // A failure in ResolvePdb is logged and treated like a missing PDB, falling back to Empty so
      // ExistsFile can still be called.
      var pdbFile = myLogger.Catch(() => assemblyPath.ResolvePdb()) ?? FileSystemPath.Empty;
      DebugData debugData;
      DebugInfoType debugInfoType;
      if (pdbFile.ExistsFile)
      {
        var pdbReadResult = PdbReader.ReadPdb(pdbFile, PdbParseLevel.Lines | PdbParseLevel.CustomDebugInformation, null);
        // A null read result leaves debugData null, which makes both the reader and the returned
        // SymbolsData null.
        debugData = pdbReadResult?.DebugData;
        debugInfoType = PdbUtils.GetPdbType(pdbFile);
      }
      else
      {
        // The embedded type chosen here later marks the result as SymbolsType.Embedded.
        debugInfoType = DebugInfoType.IMAGE_DEBUG_TYPE_EMBEDDED;
        debugData = PdbReader.ReadPdb(assemblyPath, debugInfoType);
      }
      

      
      var reader = debugData != null ? new ManagedPdbSymbolReader(debugData, DebugDataOrigin.Symbols, debugInfoType, pathConverter) : null;
      myLogger.Verbose(reader != null ? $"The reader is successfully created for {assemblyPath}" : $"Could not create reader for {assemblyPath}");
      return ToSymbolsData(lifetime, reader, debugInfoType);
    }
    catch (Exception e)
    {
      myLogger.Warn(e.Message);
      return null;
    }
  }

  public SymbolsData CreateManagedSymbolReader(Lifetime lifetime, FileSystemPath pdbFile, DebugSymbolsKind symbolsKind, IMetadataImportHolder metadataImportHolder, IPathResolutionManager pathConverter)
  {
    if (!IsPdbKind(symbolsKind))
      return null;

    try
    {
      // Here the PDB path is given directly, so there is no embedded fallback.
      if (!pdbFile.IsValidAndExistFile())
      {
        myLogger.Verbose($"Could not create reader for {pdbFile}. File doesn't exists");
        return null;
      }
      var pdbReadResult = PdbReader.ReadPdb(pdbFile, PdbParseLevel.Lines | PdbParseLevel.CustomDebugInformation, null);
      var debugData = pdbReadResult?.DebugData;
      var debugInfoType =PdbUtils.GetPdbType(pdbFile);
      var reader = debugData != null ? new ManagedPdbSymbolReader(debugData, DebugDataOrigin.Symbols, debugInfoType, pathConverter) : null;
      myLogger.Verbose(reader != null ? $"The reader is successfully created for {pdbFile}" : $"Could not create reader for {pdbFile}");
      return ToSymbolsData(lifetime, reader, debugInfoType);
    }
    catch (Exception e)
    {
      myLogger.Warn(e.Message);
      return null;
    }
  }

  public SymbolsData CreateManagedSymbolReader(Lifetime lifetime, byte[] symbolsArray, DebugSymbolsKind symbolsKind, IMetadataImportHolder metadataImportHolder, IPathResolutionManager pathConverter)
  {
    var stream = new MemoryStream(symbolsArray);
    if (!IsPdbKind(symbolsKind))
      return null;
   
    try
    {
      // The bytes are read through a stream, with a fresh GUID string as the second argument.
      var  debugData = PdbReader.ReadPdb(stream,Guid.NewGuid().ToString());
      if (debugData == null)
      {
        myLogger.Verbose("Could not create reader for Stream");
        return null;
      }

      // Reading moved the stream position, so it is rewound before the PDB type is read from the
      // same bytes.
      stream.Seek(0, SeekOrigin.Begin);
      if (!PdbUtils.TryGetPdbType(stream, out var debugInfoType))
      {
        myLogger.Error("Failed to get pdb type");
        return null;
      }
      var reader = new ManagedPdbSymbolReader(debugData, DebugDataOrigin.Symbols, debugInfoType, pathConverter);
      myLogger.Verbose("The reader is successfully created for Stream");
      // Only this path keeps the raw bytes in the resulting SymbolsData.
      return ToSymbolsData(lifetime, reader, debugInfoType, symbolsArray);
    }
    catch (Exception e)
    {
      myLogger.Error(e, "Failed to ReadPdb from stream");
      return null;
    }
  }

  

  /// <summary>
  /// Accepts every kind except None and Mdb.
  /// </summary>
  private static bool IsPdbKind(DebugSymbolsKind symbolsKind) => symbolsKind != DebugSymbolsKind.None && symbolsKind != DebugSymbolsKind.Mdb;

  /// <summary>
  /// The reader is disposed when the lifetime ends.
  /// </summary>
  private static SymbolsData ToSymbolsData(Lifetime lifetime, [CanBeNull] ManagedPdbSymbolReader reader, DebugInfoType type, byte[] bytes = null)
  {
    if (reader == null)
      return null;
    lifetime.OnTermination(reader);
    // An embedded type gives SymbolsType.Embedded; any other type gives SymbolsType.Pdb.
    return new SymbolsData(reader, bytes, type == DebugInfoType.IMAGE_DEBUG_TYPE_EMBEDDED ? SymbolsType.Embedded : SymbolsType.Pdb);
  }
}
