// Stand-in for the maker's core library (JetBrains.Core.Unit): the one value of a type that carries nothing,
// used where a call or signal has no argument or no result.
namespace JetBrains.Core
{
  public readonly struct Unit : System.IEquatable<Unit>
  {
    public static readonly Unit Instance = default(Unit);

    public bool Equals(Unit other) => true;
    public override bool Equals(object obj) => obj is Unit;
    public override int GetHashCode() => 0;
    public override string ToString() => "<unit>";
  }
}
