// Stand-in for the maker's older protocol library (JetBrains.Platform.RdFramework.RdVoid): the one value of a
// call or signal that carries nothing.
namespace JetBrains.Platform.RdFramework
{
  public readonly struct RdVoid : System.IEquatable<RdVoid>
  {
    public static readonly RdVoid Instance = default(RdVoid);

    public bool Equals(RdVoid other) => true;
    public override bool Equals(object obj) => obj is RdVoid;
    public override int GetHashCode() => 0;
    public override string ToString() => "<void>";
  }
}
