// Stand-in for the maker's protocol library (RdId, identities): the id under which a protocol entity sends and
// receives. Static ids are fixed numbers, dynamic ones are counted by each side (client odd, server even) above
// 2^48, and a child's id can be mixed from its parent's id and its name so that both sides compute the same.
using System;
using System.Threading;
using JetBrains.Serialization;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework
#else
namespace JetBrains.Rd
#endif
{
  public readonly struct RdId : IEquatable<RdId>
  {
    public static readonly RdId Nil = new RdId(0);
    public static readonly RdId Root = new RdId(1);

    public RdId(long value)
    {
      Value = value;
    }

    public long Value { get; }
    public bool IsNil => Value == 0;

    /// <summary>FNV-1a over the name, seeded with this id: the same on every runtime.</summary>
    public RdId Mix(string tail)
    {
      var hash = unchecked((ulong) Value ^ 14695981039346656037UL);
      foreach (var c in tail)
        hash = unchecked((hash ^ c) * 1099511628211UL);
      return new RdId(unchecked((long) hash));
    }

    public static RdId Read(UnsafeReader reader) => new RdId(reader.ReadLong());
    public void Write(UnsafeWriter writer) => writer.Write(Value);

    public bool Equals(RdId other) => Value == other.Value;
    public override bool Equals(object obj) => obj is RdId other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public static bool operator ==(RdId a, RdId b) => a.Value == b.Value;
    public static bool operator !=(RdId a, RdId b) => a.Value != b.Value;
    public override string ToString() => Value.ToString();
  }

  public enum IdKind
  {
    Client,
    Server
  }

  public interface IIdentities
  {
    RdId Next(RdId parent);
  }

  public class Identities : IIdentities
  {
    private const long DynamicBase = 1L << 48;
    private long myCounter;

    public Identities(IdKind kind)
    {
      myCounter = kind == IdKind.Client ? 1 : 2;
    }

    public RdId Next(RdId parent) => new RdId(DynamicBase + Interlocked.Add(ref myCounter, 2));
  }
}
