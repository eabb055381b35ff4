// Stand-in for the maker's metadata library (JetBrains.Metadata.Debug.Pdb): reads portable PDBs (a file, a stream
// or the copy embedded in an assembly) into DebugData through System.Reflection.Metadata. Windows-format PDBs need
// the native reader and yield null here.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Text;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Metadata.Utils.PE.Directories;
using JetBrains.Util;
using SrmSequencePoint = System.Reflection.Metadata.SequencePoint;

namespace JetBrains.Metadata.Debug.Pdb
{
  [Flags]
  public enum PdbParseLevel
  {
    None = 0,
    SequencePoints = 1,
    Lines = SequencePoints | 2,
    CustomDebugInformation = 4,
  }

  public class PdbReadResult
  {
    public PdbReadResult(DebugData debugData, DebugInfoType type)
    {
      DebugData = debugData;
      Type = type;
    }

    public DebugData DebugData { get; }
    public DebugInfoType Type { get; }
  }

  public static class PdbReader
  {
    private static readonly Guid ourStateMachineHoistedLocalScopes = new Guid("6DA9A61E-F8C7-4874-BE62-68BC5630DF71");
    private static readonly Guid ourAsyncMethodSteppingInformation = new Guid("54FD2AC5-E925-401A-9C2A-F94F171072F8");

    /// <summary>Reads a PDB file; null when it is not a portable PDB or cannot be read.</summary>
    public static PdbReadResult ReadPdb(FileSystemPath pdbFile, PdbParseLevel level, ILogger logger = null)
    {
      try
      {
        using (var stream = File.OpenRead(pdbFile.FullPath))
        {
          var data = ReadPdb(stream, pdbFile.FullPath);
          return data == null ? null : new PdbReadResult(data, DebugInfoType.Portable);
        }
      }
      catch (Exception e)
      {
        logger?.Warn($"Failed to read {pdbFile}: {e.Message}");
        return null;
      }
    }

    /// <summary>Reads the portable PDB embedded in an assembly's debug directory; null when there is none.</summary>
    public static DebugData ReadPdb(FileSystemPath assemblyPath, DebugInfoType type)
    {
      using (var stream = File.OpenRead(assemblyPath.FullPath))
      using (var peReader = new PEReader(stream))
      {
        var entry = peReader.ReadDebugDirectory().FirstOrDefault(x => x.Type == DebugDirectoryEntryType.EmbeddedPortablePdb);
        if (entry.DataSize == 0)
          return null;
        using (var provider = peReader.ReadEmbeddedPortablePdbDebugDirectoryData(entry))
          return Read(provider.GetMetadataReader());
      }
    }

    /// <summary>Reads a portable PDB from a stream; null when the stream holds another format.</summary>
    public static DebugData ReadPdb(Stream stream, string name)
    {
      if (!PdbUtils.TryGetPdbType(stream, out var type) || type != DebugInfoType.Portable)
        return null;
      stream.Seek(0, SeekOrigin.Begin);
      using (var provider = MetadataReaderProvider.FromPortablePdbStream(stream, MetadataStreamOptions.PrefetchMetadata))
        return Read(provider.GetMetadataReader());
    }

    private static DebugData Read(MetadataReader reader)
    {
      var documents = new List<DebugDocument>();
      foreach (var handle in reader.Documents)
      {
        var document = reader.GetDocument(handle);
        documents.Add(new DebugDocument(MetadataTokens.GetRowNumber(handle), reader.GetString(document.Name),
          reader.GetGuid(document.HashAlgorithm), reader.GetBlobBytes(document.Hash)));
      }

      var importScopes = new Dictionary<ImportScopeHandle, ImportScope>();
      var methods = new List<DebugMethod>();
      foreach (var handle in reader.MethodDebugInformation)
      {
        var info = reader.GetMethodDebugInformation(handle);
        var definition = handle.ToDefinitionHandle();
        var points = new List<Metadata.Debug.SequencePoint>();
        if (!info.SequencePointsBlob.IsNil)
        {
          foreach (var point in info.GetSequencePoints())
            points.Add(Convert(point, info.Document));
        }

        var kickoff = info.GetStateMachineKickoffMethod();
        var method = new DebugMethod(new MetadataToken((uint) MetadataTokens.GetToken(definition)),
          kickoff.IsNil ? (MetadataToken?) null : new MetadataToken((uint) MetadataTokens.GetToken(kickoff)), points);
        method.RootScope = ReadScopes(reader, definition, method, importScopes);
        ReadCustomDebugInformation(reader, definition, method);
        if (points.Count > 0 || method.RootScope.LocalVariables.Count > 0 || method.RootScope.SortedChildScopes.Any() || !kickoff.IsNil)
          methods.Add(method);
      }

      return new DebugData(documents, methods);
    }

    private static Metadata.Debug.SequencePoint Convert(SrmSequencePoint point, DocumentHandle methodDocument)
    {
      var document = point.Document.IsNil ? methodDocument : point.Document;
      return new Metadata.Debug.SequencePoint(point.Offset, MetadataTokens.GetRowNumber(document),
        point.StartLine, point.StartColumn, point.EndLine, point.EndColumn);
    }

    /// <summary>Nests the method's scopes by containment under one root spanning the body.</summary>
    private static LocalScope ReadScopes(MetadataReader reader, MethodDefinitionHandle definition, DebugMethod method,
      Dictionary<ImportScopeHandle, ImportScope> importScopes)
    {
      var scopes = reader.GetLocalScopes(definition).Select(reader.GetLocalScope)
        .OrderBy(x => x.StartOffset).ThenByDescending(x => x.EndOffset).ToList();
      if (scopes.Count == 0)
        return new LocalScope(method, null, 0, int.MaxValue, Array.Empty<DebugLocalVariable>(), null);

      LocalScope root = null;
      var open = new Stack<LocalScope>();
      foreach (var scope in scopes)
      {
        while (open.Count > 0 && scope.StartOffset >= open.Peek().EndOffset)
          open.Pop();
        var variables = scope.GetLocalVariables().Select(reader.GetLocalVariable)
          .Select(x => new DebugLocalVariable(reader.GetString(x.Name), x.Index)).ToList();
        var parent = open.Count > 0 ? open.Peek() : root;
        var local = new LocalScope(method, parent, scope.StartOffset, scope.EndOffset, variables, GetImportScope(reader, scope.ImportScope, importScopes));
        root = root ?? local;
        open.Push(local);
      }
      return root;
    }

    private static ImportScope GetImportScope(MetadataReader reader, ImportScopeHandle handle, Dictionary<ImportScopeHandle, ImportScope> cache)
    {
      if (handle.IsNil) return null;
      if (cache.TryGetValue(handle, out var result)) return result;
      var scope = reader.GetImportScope(handle);
      var imports = new List<Import>();
      foreach (var import in scope.GetImports())
      {
        var alias = import.Alias.IsNil ? null : Encoding.UTF8.GetString(reader.GetBlobBytes(import.Alias));
        // The target is a namespace or a type by the import's kind; the other accessor throws.
        var importsType = import.Kind == ImportDefinitionKind.ImportType || import.Kind == ImportDefinitionKind.AliasType;
        var importsNamespace = import.Kind == ImportDefinitionKind.ImportNamespace || import.Kind == ImportDefinitionKind.AliasNamespace ||
                               import.Kind == ImportDefinitionKind.ImportAssemblyNamespace || import.Kind == ImportDefinitionKind.AliasAssemblyNamespace;
        var targetNamespace = !importsNamespace || import.TargetNamespace.IsNil ? null : Encoding.UTF8.GetString(reader.GetBlobBytes(import.TargetNamespace));
        var targetType = !importsType || import.TargetType.IsNil ? MetadataToken.Nil : new MetadataToken((uint) MetadataTokens.GetToken(import.TargetType));
        imports.Add(new Import(alias, targetNamespace, targetType));
      }
      return cache[handle] = new ImportScope(GetImportScope(reader, scope.Parent, cache), imports);
    }

    private static void ReadCustomDebugInformation(MetadataReader reader, MethodDefinitionHandle definition, DebugMethod method)
    {
      foreach (var handle in reader.GetCustomDebugInformation(definition))
      {
        var info = reader.GetCustomDebugInformation(handle);
        var kind = reader.GetGuid(info.Kind);
        var blob = reader.GetBlobReader(info.Value);
        if (kind == ourStateMachineHoistedLocalScopes)
        {
          var scopes = new List<StateMachineHoistedLocalScope>();
          while (blob.RemainingBytes > 0)
          {
            var start = blob.ReadInt32();
            var length = blob.ReadInt32();
            scopes.Add(new StateMachineHoistedLocalScope(start, start + length));
          }
          method.StateMachineHoistedLocalScopes = new StateMachineHoistedLocalScopesData(scopes);
        }
        else if (kind == ourAsyncMethodSteppingInformation)
        {
          // The catch handler offset is stored plus one, zero meaning no handler.
          var catchHandler = (int) blob.ReadUInt32() - 1;
          var yields = new List<int>();
          var resumes = new List<int>();
          var moveNexts = new List<MetadataToken>();
          while (blob.RemainingBytes > 0)
          {
            yields.Add(blob.ReadInt32());
            resumes.Add(blob.ReadInt32());
            moveNexts.Add(new MetadataToken(0x06, (uint) blob.ReadCompressedInteger()));
          }
          method.AsyncMethodSteppingInformation = new AsyncMethodSteppingInformationData(catchHandler, yields.ToArray(), resumes.ToArray(), moveNexts.ToArray());
        }
      }
    }
  }

  public static class PdbUtils
  {
    private static readonly byte[] ourWindowsPdbSignature = Encoding.ASCII.GetBytes("Microsoft C/C++ MSF 7.00");

    /// <summary>The CodeView and embedded-PDB entries of an assembly's debug directory.</summary>
    public static IReadOnlyList<DebugInfo> GetDebugInfos(FileSystemPath assemblyPath)
    {
      try
      {
        return GetDebugInfosThrow(assemblyPath);
      }
      catch (Exception)
      {
        return Array.Empty<DebugInfo>();
      }
    }

    public static IReadOnlyList<DebugInfo> GetDebugInfosThrow(FileSystemPath assemblyPath)
    {
      using (var stream = File.OpenRead(assemblyPath.FullPath))
      using (var peReader = new PEReader(stream))
      {
        var result = new List<DebugInfo>();
        foreach (var entry in peReader.ReadDebugDirectory())
        {
          if (entry.Type == DebugDirectoryEntryType.CodeView)
          {
            var data = peReader.ReadCodeViewDebugDirectoryData(entry);
            result.Add(new DebugInfo(DebugInfoType.CODEVIEW, data.Path, data.Guid));
          }
          else if (entry.Type == DebugDirectoryEntryType.EmbeddedPortablePdb)
            result.Add(new DebugInfo(DebugInfoType.IMAGE_DEBUG_TYPE_EMBEDDED, null, Guid.Empty));
        }
        return result;
      }
    }

    /// <summary>The id that ties a portable PDB to its assembly; null for another format.</summary>
    public static DebugInfo TryGetPdbDebugInfo(FileSystemPath pdbPath)
    {
      try
      {
        using (var stream = File.OpenRead(pdbPath.FullPath))
        {
          if (!TryGetPdbType(stream, out var type) || type != DebugInfoType.Portable) return null;
          stream.Seek(0, SeekOrigin.Begin);
          using (var provider = MetadataReaderProvider.FromPortablePdbStream(stream))
          {
            var id = new BlobContentId(provider.GetMetadataReader().DebugMetadataHeader.Id);
            return new DebugInfo(DebugInfoType.CODEVIEW, pdbPath.FullPath, id.Guid);
          }
        }
      }
      catch (Exception)
      {
        return null;
      }
    }

    public static DebugInfoType GetPdbType(FileSystemPath pdbFile)
    {
      using (var stream = File.OpenRead(pdbFile.FullPath))
        return TryGetPdbType(stream, out var type) ? type : throw new BadImageFormatException("Unknown symbol file format", pdbFile.FullPath);
    }

    /// <summary>Tells a portable PDB (metadata signature "BSJB") from a Windows one by the file's first bytes.</summary>
    public static bool TryGetPdbType(Stream stream, out DebugInfoType type)
    {
      var header = new byte[ourWindowsPdbSignature.Length];
      var read = stream.Read(header, 0, header.Length);
      type = DebugInfoType.NONE;
      if (read >= 4 && header[0] == 'B' && header[1] == 'S' && header[2] == 'J' && header[3] == 'B')
      {
        type = DebugInfoType.Portable;
        return true;
      }
      return read == header.Length && header.SequenceEqual(ourWindowsPdbSignature);
    }
  }
}
