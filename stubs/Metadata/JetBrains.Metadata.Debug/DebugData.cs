// Stand-in for the maker's metadata library (JetBrains.Metadata.Debug): the symbol model of one module - documents,
// methods with sequence points, local scopes and import scopes - filled by PdbReader from a portable PDB.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Util;

namespace JetBrains.Metadata.Debug
{
  public enum DebugDataOrigin
  {
    None = 0,
    NONE = None,
    Symbols,
    MANAGED,
    AVAILABLE_EXACT,
    AVAILABLE_WRONG_SOURCE_TIMESTAMP,
    AVAILABLE_WRONG_BUILD,
  }

  public class DebugDocument
  {
    public DebugDocument(int index, string url, Guid checksumAlgorithmId, byte[] checksum)
    {
      Index = index;
      URL = url;
      ChecksumAlgorithmId = checksumAlgorithmId;
      Checksum = checksum;
    }

    public int Index { get; }
    public string URL { get; }
    public Guid ChecksumAlgorithmId { get; }
    public byte[] Checksum { get; }
    public override string ToString() => URL;
  }

  public class SequencePoint
  {
    public const int HiddenLine = 0xFEEFEE;

    public SequencePoint(int ilOffset, int documentIndex, int startLine, int startColumn, int endLine, int endColumn)
    {
      IlOffset = ilOffset;
      DocumentIndex = documentIndex;
      StartLine = startLine;
      StartColumn = startColumn;
      EndLine = endLine;
      EndColumn = endColumn;
    }

    public int IlOffset { get; }
    public int DocumentIndex { get; }
    public int StartLine { get; }
    public int StartColumn { get; }
    public int EndLine { get; }
    public int EndColumn { get; }
    public bool IsHidden => StartLine == HiddenLine;
    public override string ToString() => $"IL_{IlOffset:X4} ({StartLine},{StartColumn})-({EndLine},{EndColumn})";
  }

  public class DebugLocalVariable
  {
    public DebugLocalVariable(string name, int ilIndex)
    {
      Name = name;
      IlIndex = ilIndex;
    }

    public string Name { get; }
    public int IlIndex { get; }
  }

  public class Import
  {
    public Import(string alias, string targetNamespace, MetadataToken targetType)
    {
      Alias = alias;
      TargetNamespace = targetNamespace;
      TargetType = targetType;
    }

    public string Alias { get; }
    public string TargetNamespace { get; }
    public MetadataToken TargetType { get; }
  }

  public class ImportScope
  {
    public ImportScope(ImportScope parent, IReadOnlyList<Import> imports)
    {
      Parent = parent;
      Imports = imports;
    }

    public ImportScope Parent { get; }
    public IReadOnlyList<Import> Imports { get; }
  }

  public class LocalScope
  {
    private readonly List<LocalScope> myChildren = new List<LocalScope>();

    public LocalScope(DebugMethod method, LocalScope parent, int startOffset, int endOffset, IReadOnlyList<DebugLocalVariable> localVariables, ImportScope importScope)
    {
      Method = method;
      Parent = parent;
      StartOffset = startOffset;
      EndOffset = endOffset;
      LocalVariables = localVariables;
      ImportScope = importScope;
      parent?.myChildren.Add(this);
    }

    public DebugMethod Method { get; }
    public LocalScope Parent { get; }
    public int StartOffset { get; }
    public int EndOffset { get; }
    public IReadOnlyList<DebugLocalVariable> LocalVariables { get; }
    public ImportScope ImportScope { get; }
    public IEnumerable<LocalScope> SortedChildScopes => myChildren.OrderBy(x => x.StartOffset);
  }

  public class DebugMethod
  {
    public DebugMethod(MetadataToken token, MetadataToken? kickoffMethod, IReadOnlyList<SequencePoint> sequencePoints)
    {
      Token = token;
      KickoffMethod = kickoffMethod;
      SequencePoints = sequencePoints;
    }

    public MetadataToken Token { get; }
    public MetadataToken? KickoffMethod { get; }
    public IReadOnlyList<SequencePoint> SequencePoints { get; }
    public IEnumerable<int> SequencePointsDocumentIndices => SequencePoints.Select(x => x.DocumentIndex).Distinct();

    /// <summary>The scope covering the whole body; an empty one where the symbols record none.</summary>
    public LocalScope RootScope { get; set; }

    public StateMachineHoistedLocalScopesData StateMachineHoistedLocalScopes { get; set; }
    public AsyncMethodSteppingInformationData AsyncMethodSteppingInformation { get; set; }
  }

  public class DebugData
  {
    private readonly Dictionary<int, DebugDocument> myDocuments;
    private readonly Dictionary<MetadataToken, DebugMethod> myMethods;

    public DebugData(IEnumerable<DebugDocument> documents, IEnumerable<DebugMethod> methods)
    {
      myDocuments = documents.ToDictionary(x => x.Index);
      myMethods = methods.ToDictionary(x => x.Token);
    }

    public IEnumerable<DebugDocument> Documents => myDocuments.Values;
    public IEnumerable<DebugMethod> Methods => myMethods.Values;

    public DebugDocument TryGetDocument(int index) => myDocuments.TryGetValue(index, out var document) ? document : null;

    /// <summary>A document whose URL names the same file: the same text, or the same parsed path.</summary>
    public DebugDocument TryGetDocument(string url)
    {
      if (string.IsNullOrEmpty(url)) return null;
      var path = FileSystemPath.TryParse(url);
      return myDocuments.Values.FirstOrDefault(x => x.URL == url) ??
             (path.IsEmpty ? null : myDocuments.Values.FirstOrDefault(x => FileSystemPath.TryParse(x.URL) == path));
    }

    public DebugMethod TryGetMethod(MetadataToken token) => myMethods.TryGetValue(token, out var method) ? method : null;
  }

  /// <summary>Debug data of one module with where it came from.</summary>
  public class ExtendedDebugData
  {
    public static readonly IEqualityComparer<ExtendedDebugData> EqualityComparer = new Comparer();

    public ExtendedDebugData(DebugData debugData, DebugDataOrigin origin, Guid mvid, FileSystemPath assemblyPath)
    {
      DebugData = debugData;
      Origin = origin;
      Mvid = mvid;
      AssemblyPath = assemblyPath;
    }

    public DebugData DebugData { get; }
    public DebugDataOrigin Origin { get; }
    public Guid Mvid { get; }
    public FileSystemPath AssemblyPath { get; }

    private sealed class Comparer : IEqualityComparer<ExtendedDebugData>
    {
      public bool Equals(ExtendedDebugData x, ExtendedDebugData y) =>
        ReferenceEquals(x, y) || x != null && y != null && x.Mvid == y.Mvid && x.Origin == y.Origin && ReferenceEquals(x.DebugData, y.DebugData);

      public int GetHashCode(ExtendedDebugData obj) => obj.Mvid.GetHashCode() ^ (int) obj.Origin;
    }
  }

  /// <summary>The host's source of debug data for modules without symbols (decompiled code).</summary>
  public interface ITypeDebugInfoProvider
  {
    Task<ExtendedDebugData> GetTypeDebugInfoFromToken(FileSystemPath modulePath, uint token);
    Task<ExtendedDebugData> GetTypeDebugInfoFromDocument(FileSystemPath documentPath);
    FileSystemPath GetDebugDataDirectoryCache();
  }
}
