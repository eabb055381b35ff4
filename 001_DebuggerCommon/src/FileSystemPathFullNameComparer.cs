/*
 * Equality comparer under which two FileSystemPath values are equal exactly when the path type's
 * == operator says so; it hashes with the path's own GetHashCode.
 */
using System.Collections.Generic;
using JetBrains.Util;

namespace Debugger.Common
{
  public class FileSystemPathFullNameComparer : IEqualityComparer<FileSystemPath>
  {
    public static readonly FileSystemPathFullNameComparer Instance = new FileSystemPathFullNameComparer();

    public bool Equals(FileSystemPath x, FileSystemPath y) => x == y;

    public int GetHashCode(FileSystemPath obj) => obj.GetHashCode();
  }
}
