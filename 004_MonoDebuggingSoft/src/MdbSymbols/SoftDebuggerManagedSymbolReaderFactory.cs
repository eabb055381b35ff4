/*
 * Creates symbol readers for assemblies or streams according to the requested debug-symbols kind.
 * PDB reading is handed to a lazily created SymUnmanagedReaderFactory, while Mono .mdb files are
 * read here. When the kind is None, PDB is tried first and MDB is tried only if that yields null.
 * MDB read failures are logged and give a null reader instead of an exception. Disposing the
 * factory disposes the PDB factory if one was created.
 */
using System;
using System.IO;
using System.Linq;
using Mono.CompilerServices.SymbolWriter;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Client.ManagedSymbols;
using Mono.Debugging.Client.ManagedSymbols.UnmanagedSymbols;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Soft.MdbSymbols
{
  public class SoftDebuggerManagedSymbolReaderFactory : IManagedSymbolReaderFactory
  {
    private SymUnmanagedReaderFactory myPdbSymbolReaderFactory;

    private readonly ILogger myLogger = Logger.GetLogger<SoftDebuggerManagedSymbolReaderFactory>();

    public IManagedSymbolReader CreateManagedSymbolReaderForAssembly(FileSystemPath assemblyPath, DebuggerOptions.DebugSymbolsKind symbolsKind, ModuleMetadata metadata, IDebugPathConverter pathConverter)
    {
      // Embedded symbols are not handled here and yield null. A value outside the four known kinds
      // throws InvalidOperationException.
      switch (symbolsKind)
      {
        case DebuggerOptions.DebugSymbolsKind.None:
          return CreateManagedPdbSymbolReader(assemblyPath, metadata, pathConverter) ??
                 CreateManagedMdbSymbolReader(assemblyPath, pathConverter);
        case DebuggerOptions.DebugSymbolsKind.Pdb:
          return CreateManagedPdbSymbolReader(assemblyPath, metadata, pathConverter);
        case DebuggerOptions.DebugSymbolsKind.MonoSymbolFile:
          return CreateManagedMdbSymbolReader(assemblyPath, pathConverter);
        case DebuggerOptions.DebugSymbolsKind.Embedded:
          return null;
        default:
          throw new InvalidOperationException("Invalid DebugSymbolsKind");
      }
    }

    /// <summary>
    /// Always throws NotSupportedException; only the assembly-path and stream overloads create
    /// readers.
    /// </summary>
    public IManagedSymbolReader CreateManagedSymbolReader(FileSystemPath symbolFilePath, DebuggerOptions.DebugSymbolsKind symbolsKind, ModuleMetadata metadata = null, IDebugPathConverter pathConverter = null)
    {
      throw new NotSupportedException();
    }

    public IManagedSymbolReader CreateManagedSymbolReader(Stream stream, DebuggerOptions.DebugSymbolsKind symbolsKind,
      ModuleMetadata metadata = null, IDebugPathConverter pathConverter = null)
    {
      
      // A supplied path converter is reported as an error in the log, yet the call goes on and
      // passes it to the readers.
      if (pathConverter != null)
        myLogger.Error("Not supported custom path translator for SoftDebuggerManagedSymbolReaderFactory");
      
      switch (symbolsKind)
      {
        case DebuggerOptions.DebugSymbolsKind.None:
          return CreateManagedPdbSymbolReader(stream, metadata, pathConverter) ??
                 CreateManagedMdbSymbolReader(stream, pathConverter);
        case DebuggerOptions.DebugSymbolsKind.Pdb:
          return CreateManagedPdbSymbolReader(stream, metadata, pathConverter);
        case DebuggerOptions.DebugSymbolsKind.MonoSymbolFile:
          return CreateManagedMdbSymbolReader(stream, pathConverter);
        case DebuggerOptions.DebugSymbolsKind.Embedded:
          return null;
        default:
          throw new InvalidOperationException("Invalid DebugSymbolsKind");
      }
    }

    public void Dispose()
    {
      myPdbSymbolReaderFactory?.Dispose();
    }

    /// <summary>
    /// Reads the whole MDB from the stream. A file with no source entries gives no reader, and any
    /// exception while reading or constructing is logged as a warning and returns null.
    /// </summary>
    public ManagedMdbSymbolReader CreateManagedMdbSymbolReader(Stream stream, IDebugPathConverter pathConverter)
    {
      try
      {
        var monoSymbolFile = MonoSymbolFile.ReadSymbolFile(stream);
        if (monoSymbolFile.Sources.IsEmpty())
        {
          myLogger.Verbose("The reader is not created, because mdb doesn't contains sources");
          return null;
        }
        var reader         = new ManagedMdbSymbolReader(myLogger.GetSublogger("ManagedMdbSymbolReaderLogger"), monoSymbolFile, pathConverter);
        myLogger.Verbose("The reader is successfully created for stream");
        return reader;
      }
      catch (Exception e)
      {
        myLogger.Warn(e, $"Failed to read debug info from binary {stream}");
        return null;
      }
    }

    public ManagedMdbSymbolReader CreateManagedMdbSymbolReader(FileSystemPath assemblyPath, IDebugPathConverter pathConverter)
    {
      try
      {
        // Only a non-empty, absolute path that is valid on this OS and points to an existing
        // assembly is considered. The symbol file is expected next to it with ".mdb" appended to
        // the full name, so app.exe is looked up as app.exe.mdb.
        if (assemblyPath.IsEmpty || !assemblyPath.IsAbsolute || !assemblyPath.IsValidOnCurrentOS
            || !assemblyPath.ExistsFile)
        {
          return null;
        }
        var mdbPath = assemblyPath.AddSuffix(".mdb");
        if (!mdbPath.ExistsFile)
          return null;
        // The file is read completely into memory, so the stream handed to the symbol file keeps
        // no handle on the .mdb open.
        var bytes = mdbPath.ReadAllBytes();
        var stream = new MemoryStream(bytes);
        var reader = CreateManagedMdbSymbolReader(stream, pathConverter);
        if (reader != null)
        {
          myLogger.Verbose($"The reader is successfully created for {mdbPath}");
        }
        else
        {
          myLogger.Verbose($"Could not create reader for {mdbPath}");
        }

        return reader;

      }
      catch (Exception e)
      {
        myLogger.Warn(e, $"Failed to read debug info from binary {assemblyPath}");
        return null;
      }
    }

    public IManagedSymbolReader CreateManagedPdbSymbolReader(FileSystemPath assemblyPath, ModuleMetadata metadataAssembly, IDebugPathConverter converter)
    {
      // Both PDB overloads share one SymUnmanagedReaderFactory, which is created on first use and
      // released by Dispose.
      myPdbSymbolReaderFactory ??= new SymUnmanagedReaderFactory();
      return myPdbSymbolReaderFactory.CreateManagedSymbolReaderForAssembly(assemblyPath, DebuggerOptions.DebugSymbolsKind.Pdb, metadataAssembly, converter);
    }

    public IManagedSymbolReader CreateManagedPdbSymbolReader(Stream stream, ModuleMetadata metadataAssembly, IDebugPathConverter converter)
    {
      myPdbSymbolReaderFactory ??= new SymUnmanagedReaderFactory();
      return myPdbSymbolReaderFactory.CreateManagedSymbolReader(stream, DebuggerOptions.DebugSymbolsKind.Pdb, metadataAssembly,
        converter);
    }
  }
}
