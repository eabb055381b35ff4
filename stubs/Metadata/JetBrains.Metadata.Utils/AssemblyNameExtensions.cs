// Stand-in for the maker's metadata library (JetBrains.Metadata.Utils.AssemblyNameExtensions): comparing assembly
// names by their simple name only.
using System;
using System.Collections.Generic;

namespace JetBrains.Metadata.Utils
{
  public static class AssemblyNameExtensions
  {
    /// <summary>Names are equal when their simple names are, ignoring case; version, culture and key don't count.</summary>
    public sealed class SimpleNameComparer : IEqualityComparer<AssemblyNameInfo>
    {
      public static readonly SimpleNameComparer Default = new SimpleNameComparer();

      public bool Equals(AssemblyNameInfo x, AssemblyNameInfo y) =>
        ReferenceEquals(x, y) || x != null && y != null && string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);

      public int GetHashCode(AssemblyNameInfo obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(obj?.Name ?? "");
    }
  }
}
