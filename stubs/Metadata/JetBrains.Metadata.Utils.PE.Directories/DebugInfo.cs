// Stand-in for the maker's metadata library (JetBrains.Metadata.Utils.PE.Directories): debug directory entries of
// a PE file and the kinds of symbol data.
using System;

namespace JetBrains.Metadata.Utils.PE.Directories
{
  public enum DebugInfoType
  {
    /// <summary>A Windows (native format) PDB.</summary>
    NONE = 0,
    CODEVIEW = 2,
    CV = CODEVIEW,
    IMAGE_DEBUG_TYPE_EMBEDDED = 17,
    Portable = 100,
    EmbeddedPortable = 101,
  }

  /// <summary>A CodeView entry of the debug directory: the PDB it names and the signature that ties them.</summary>
  public class DebugInfo : IEquatable<DebugInfo>
  {
    public DebugInfo(DebugInfoType type, string pdbFile, Guid signature)
    {
      Type = type;
      PdbFile = pdbFile;
      Signature = signature;
    }

    public DebugInfoType Type { get; }
    public string PdbFile { get; }
    public Guid Signature { get; }

    public bool Equals(DebugInfo other) => other != null && Signature == other.Signature;
    public override bool Equals(object obj) => Equals(obj as DebugInfo);
    public override int GetHashCode() => Signature.GetHashCode();
  }
}
