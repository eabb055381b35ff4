// Stand-in for the maker's utility library (JetBrains.Util.Version2): a version of a major and a minor number,
// compared by major, then minor. Working.
using System;

namespace JetBrains.Util
{
  public sealed class Version2 : IComparable<Version2>
  {
    public Version2(uint major, uint minor)
    {
      Major = major;
      Minor = minor;
    }

    public uint Major { get; }
    public uint Minor { get; }

    public int CompareTo(Version2 other) => Major != other.Major ? Major.CompareTo(other.Major) : Minor.CompareTo(other.Minor);

    public static bool operator <(Version2 a, Version2 b) => a.CompareTo(b) < 0;
    public static bool operator >(Version2 a, Version2 b) => a.CompareTo(b) > 0;

    public override string ToString() => Major + "." + Minor;
  }
}
