/*
 * Holds the short name of a path together with its string hash, computed once, so short names
 * compare and hash cheaply as dictionary keys; equality checks the stored hash before the text,
 * and the nested comparer reuses that hash.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Util;
using Debugger.Common.Utils;

namespace Debugger.Common.PathResolution
{
  public readonly struct ShortName : IEquatable<ShortName>
  {
    public readonly string Name;
    public readonly int HashCode;

    // ReSharper disable once InconsistentNaming
    private ShortName([NotNull] string shortName)
    {
      Name = shortName;
      HashCode = shortName.GetHashCode();
    }

    public static ShortName Create([NotNull] FileSystemPath path) => new ShortName(path.Name);

    /// <summary>
    /// With alreadyShort the string is used as the name unchanged; otherwise PathUtil first reduces
    /// the path to its short name.
    /// </summary>
    public static ShortName Create([NotNull] string path, bool alreadyShort = false)
    {
      var shortName = alreadyShort ? path : PathUtil.GetShortNameWithoutCheckInvalidPathChars(path);
      return new ShortName(shortName);
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      return (obj is ShortName shortName) && Equals(shortName);
    }

    /// <summary>
    /// Different hashes settle inequality without reading the text; equal hashes still need the
    /// ordinal string comparison, because different names can share a hash.
    /// </summary>
    public bool Equals(ShortName other) => HashCode == other.HashCode && string.Equals(Name, other.Name);
    public override int GetHashCode() => HashCode;

    public sealed class EqualityComparer : IEqualityComparer<ShortName>
    {
      public static IEqualityComparer<ShortName> Instance { get; } = new EqualityComparer();

      public bool Equals(ShortName x, ShortName y) => x.Equals(y);
      public int GetHashCode(ShortName obj) => obj.HashCode;
    }
  }
}
