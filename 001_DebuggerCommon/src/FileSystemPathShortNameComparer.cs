using System;
using System.Collections.Generic;
using JetBrains.Util;

namespace Debugger.Common
{
  /// <summary>
  /// Matches paths by file name alone, so files with the same name in different folders count as
  /// equal.
  /// </summary>
  public class FileSystemPathShortNameComparer : IEqualityComparer<FileSystemPath>
  {
    public static readonly FileSystemPathShortNameComparer Instance = new FileSystemPathShortNameComparer();

    public int Compare(FileSystemPath x, FileSystemPath y) => StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name);

    public bool Equals(FileSystemPath x, FileSystemPath y) => FileSystemDefinition.PathStringEquality.Equals(x.Name, y.Name);
    /// <summary>
    /// The hash uses the same path string equality as Equals, so matching names land in the same
    /// bucket.
    /// </summary>
    public int GetHashCode(FileSystemPath obj) => FileSystemDefinition.PathStringEquality.GetHashCode(obj.Name);
  }
}
