/*
 * Creates symbol readers for debugged assemblies, choosing between the PDB path handled by a
 * SymManagedReaderFactory and Mono MDB data read with MonoSymbolFile. The public dispatch methods
 * map a DebugSymbolsKind to either path-based or byte-based creators. For MdbOrPdb the PDB reader
 * is tried first, and MDB is attempted only when that returns null. The path-based MDB creator
 * looks for the .mdb file next to the assembly, reads its bytes and hands them to the byte-based
 * creator. MDB failures are logged and turned into null, so callers get null both when symbols are
 * absent and when they cannot be read.
 */
using System;
using System.IO;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.ManagedSymbols.UnmangedSymbols;
using Debugger.Common.PathResolution;
using Debugger.Common.SymReaders;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.CompilerServices.SymbolWriter;

namespace Mono.Debugging.Soft.MdbSymbols
{
  public class SoftDebuggerManagedSymbolReaderFactory : IManagedSymbolReaderFactory
  {
    private readonly Lifetime myLifetime;
    /// <summary>
    /// Built with the constructor's lifetime, while each create call still passes its own lifetime
    /// through to the PDB factory.
    /// </summary>
    private readonly SymManagedReaderFactory myPdbSymbolReaderFactory;
    private readonly ILogger myLogger = Logger.GetLogger<SoftDebuggerManagedSymbolReaderFactory>();

    public SoftDebuggerManagedSymbolReaderFactory(Lifetime lifetime)
    {
      myLifetime = lifetime;
      myPdbSymbolReaderFactory = new SymManagedReaderFactory(lifetime);
    }

    public SymbolsData CreateManagedSymbolReaderForAssembly(Lifetime lifetime, FileSystemPath assemblyPath, DebugSymbolsKind symbolsKind, IMetadataImportHolder metadataImportHolder, IPathResolutionManager pathConverter)
    {  
      switch (symbolsKind)
      {
        // The ?? operator means MDB is consulted only when PDB creation yields null.
        case DebugSymbolsKind.MdbOrPdb:
          //Try pdb then mdb
          return CreateManagedPdbSymbolReader(lifetime, assemblyPath, metadataImportHolder, pathConverter)
            ??  CreateManagedMdbSymbolReader(lifetime, assemblyPath, pathConverter, metadataImportHolder);
        
        case DebugSymbolsKind.Pdb:
          return CreateManagedPdbSymbolReader(lifetime, assemblyPath, metadataImportHolder, pathConverter);
        
        case DebugSymbolsKind.Mdb:
          return CreateManagedMdbSymbolReader(lifetime, assemblyPath, pathConverter, metadataImportHolder);
        
        // None returns null immediately without touching the file system.
        case DebugSymbolsKind.None:
          return null;
        
        default:
          throw new InvalidOperationException("Invalid DebugSymbolsKind");
      }
    }

    /// <summary>
    /// Creating a reader from a symbol file path is not supported here; callers must use the
    /// assembly-path or byte-array overloads.
    /// </summary>
    public SymbolsData CreateManagedSymbolReader(Lifetime lifetime, FileSystemPath symbolFilePath, DebugSymbolsKind symbolsKind,
      IMetadataImportHolder metadataImportHolder, IPathResolutionManager pathConverter)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Mirrors the assembly-path dispatch but for symbols already loaded into memory, with the same
    /// PDB-then-MDB order for MdbOrPdb.
    /// </summary>
    public SymbolsData CreateManagedSymbolReader(Lifetime lifetime, byte[] symbolsArray, DebugSymbolsKind symbolsKind,
      IMetadataImportHolder metadataImportHolder, IPathResolutionManager pathConverter)
    {
      switch (symbolsKind)
      {
        case DebugSymbolsKind.MdbOrPdb:
          //Try pdb then mdb
          return CreateManagedPdbSymbolReader(lifetime, symbolsArray, metadataImportHolder, pathConverter)
            ?? CreateManagedMdbSymbolReader(lifetime, symbolsArray, pathConverter, metadataImportHolder);
        
        case DebugSymbolsKind.Pdb:
          return CreateManagedPdbSymbolReader(lifetime, symbolsArray, metadataImportHolder, pathConverter);
        
        case DebugSymbolsKind.Mdb:
          return CreateManagedMdbSymbolReader(lifetime, symbolsArray, pathConverter, metadataImportHolder);
        
        case DebugSymbolsKind.None:
          return null;
        
        default:
          throw new InvalidOperationException("Invalid DebugSymbolsKind");
      }
    }

    public SymbolsData CreateManagedMdbSymbolReader(Lifetime lifetime, byte[] symbolsArray, IPathResolutionManager pathConverter, IMetadataImportHolder metadataImportHolder)
    {
      try
      {
        var stream = new MemoryStream(symbolsArray);
        // The stream is not disposed here but is tied to the lifetime, so it stays open until that
        // lifetime terminates.
        lifetime.OnTermination(stream);
        var symbolFile = MonoSymbolFile.ReadSymbolFile(stream);
        var symbolReader = new ManagedMdbSymbolReader(symbolFile, pathConverter, lifetime, myLogger, metadataImportHolder);
        myLogger.Verbose("The reader is successfully created for stream");
        // The SymbolsData keeps the original byte array alongside the reader and marks it as Mdb.
        return new SymbolsData(symbolReader, symbolsArray, SymbolsType.Mdb);
      }
      catch (Exception e)
      {
        // Any exception from parsing or reader construction is logged as external input and
        // converted to null rather than propagated.
        myLogger.Warn(e, ExceptionOrigin.ExternalUntrusted, $"Failed to read debug info from binary {symbolsArray}");
        return null;
      }
    }

    public SymbolsData CreateManagedMdbSymbolReader(Lifetime lifetime, FileSystemPath assemblyPath,
      IPathResolutionManager pathConverter, IMetadataImportHolder metadataImportHolder)
    {
      try
      {
        // Empty, relative, OS-invalid or nonexistent assembly paths return null quietly, without a
        // warning being logged.
        if (assemblyPath.IsEmpty || !assemblyPath.IsAbsolute || !assemblyPath.IsValidOnCurrentOS || !assemblyPath.ExistsFile)
        {
          return null;
        }

        // The MDB name is the full assembly path plus ".mdb", for example /app/Foo.dll becomes
        // /app/Foo.dll.mdb.
        var mdbPath = assemblyPath.AddSuffix(".mdb");

        if (!mdbPath.ExistsFile)
        {
          return null;
        }
        var bytes = mdbPath.ReadAllBytes();
        // The byte-based overload catches its own errors, so this method's catch mainly covers
        // path checks and reading the file.
        var symbolReader = CreateManagedMdbSymbolReader(lifetime, bytes, pathConverter, metadataImportHolder);
        myLogger.Verbose($"The reader is successfully created for {mdbPath}");
        return symbolReader;
      }
      catch (Exception e)
      {
        myLogger.Warn(e, ExceptionOrigin.ExternalUntrusted, $"Failed to read debug info from binary {assemblyPath}");
        return null;
      }
    }

    /// <summary>
    /// Always asks the PDB factory for Pdb, whatever kind the caller started with.
    /// </summary>
    public SymbolsData CreateManagedPdbSymbolReader(Lifetime lifetime, FileSystemPath assemblyPath, IMetadataImportHolder metadataImportHolder, IPathResolutionManager converter)
    {
      return myPdbSymbolReaderFactory.CreateManagedSymbolReaderForAssembly(lifetime, assemblyPath, DebugSymbolsKind.Pdb, metadataImportHolder, converter);
    }

    /// <summary>
    /// Byte-array counterpart that also forces Pdb when delegating to the PDB factory.
    /// </summary>
    public SymbolsData CreateManagedPdbSymbolReader(Lifetime lifetime, byte[] symbolsArray, IMetadataImportHolder metadataImportHolder, IPathResolutionManager converter)
    {
      return myPdbSymbolReaderFactory.CreateManagedSymbolReader(lifetime, symbolsArray, DebugSymbolsKind.Pdb, metadataImportHolder, converter);
    }
    
  }
}
