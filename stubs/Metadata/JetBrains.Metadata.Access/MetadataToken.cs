// Stand-in for the maker's metadata library (JetBrains.Metadata.Access.MetadataToken): an ECMA-335 token, table
// kind in the high byte and row in the low three bytes.
using System;

namespace JetBrains.Metadata.Access
{
  public struct MetadataToken : IEquatable<MetadataToken>
  {
    public static readonly MetadataToken Nil = new MetadataToken(0);

    public MetadataToken(uint value)
    {
      Value = value;
    }

    public MetadataToken(uint table, uint rid) : this(table << 24 | rid)
    {
    }

    public uint Value { get; }
    public uint Table => Value >> 24;
    public uint Rid => Value & 0x00FFFFFF;

    public bool IsNil => Rid == 0;
    public bool IsTypeDef => Table == 0x02;
    public bool IsTypeRef => Table == 0x01;
    public bool IsTypeSpec => Table == 0x1B;
    public bool IsMethodSpec => Table == 0x2B;
    public bool IsString => Table == 0x70;

    public static explicit operator MetadataToken(uint value) => new MetadataToken(value);
    public static explicit operator MetadataToken(int value) => new MetadataToken(unchecked((uint) value));
    public static explicit operator uint(MetadataToken token) => token.Value;
    public static explicit operator int(MetadataToken token) => unchecked((int) token.Value);
    public static bool operator ==(MetadataToken left, MetadataToken right) => left.Value == right.Value;
    public static bool operator !=(MetadataToken left, MetadataToken right) => left.Value != right.Value;

    public bool Equals(MetadataToken other) => Value == other.Value;
    public override bool Equals(object obj) => obj is MetadataToken other && Equals(other);
    public override int GetHashCode() => (int) Value;
    public override string ToString() => $"0x{Value:X8}";
  }
}
