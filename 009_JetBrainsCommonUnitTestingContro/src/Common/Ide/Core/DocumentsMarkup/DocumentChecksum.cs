using System;
using System.Linq;
using JetBrains.Metadata.Debug;
using JetBrains.Util;

namespace JetBrains.Common.Ide.Core.DocumentsMarkup
{
  /// <summary>
  /// A checksum of a source document's text, with the id of its algorithm (<see cref="HashAlgorithms"/>); equal when
  /// both are.
  /// </summary>
  public sealed class DocumentChecksum : IEquatable<DocumentChecksum>
  {
    public DocumentChecksum(Guid algorithmId, byte[] value)
    {
      AlgorithmId = algorithmId;
      Value = value;
    }

    public Guid AlgorithmId { get; }
    public byte[] Value { get; }

    public bool Equals(DocumentChecksum other) => other != null && other.AlgorithmId == AlgorithmId && ArrayUtil.Equals(other.Value, Value);

    public override bool Equals(object obj) => Equals(obj as DocumentChecksum);

    public override int GetHashCode() => Value.Aggregate(AlgorithmId.GetHashCode(), (hash, b) => hash * 31 + b);

    public override string ToString() => ChecksumAlgorithmsHelper.GetName(AlgorithmId) + ":" + ArrayUtil.ToHexString(Value);
  }
}
