/*
 * Wraps a path string and gives access to its file-system parts and existence, and can resolve it
 * against another path. A null path is stored as an empty string, so FullPath and ToString never
 * return null. Equality and hashing compare the exact string, so paths that differ in case or
 * separators are not equal.
 */
using System;
using System.IO;

namespace JetBrains.Platform.MsBuild.TaskCommon.Utils
{
  public class MsBuildPath : IEquatable<MsBuildPath>
  {
    private readonly string myPath;

    public MsBuildPath(string path)
    {
      // Replacing null with an empty string keeps GetHashCode and the Path calls from receiving
      // null.
      myPath = path ?? string.Empty;
    }

    public string FullPath
    {
      get { return myPath; }
    }

    public string Directory
    {
      get { return Path.GetDirectoryName(myPath); }
    }

    public bool IsEmpty
    {
      get { return string.IsNullOrEmpty(myPath); }
    }

    public string Name
    {
      get { return Path.GetFileName(myPath); }
    }

    public string NameWithoutExtension
    {
      get { return Path.GetFileNameWithoutExtension(myPath); }
    }

    public string ExtensionWithDot
    {
      get { return Path.GetExtension(myPath); }
    }

    public bool ExistsFile
    {
      get
      {
        // An empty path is reported as not existing without calling the file system.
        return !IsEmpty && File.Exists(myPath);
      }
    }

    public bool ExistsDirectory
    {
      get
      {
        return !IsEmpty && System.IO.Directory.Exists(myPath);
      }
    }

    public System.DateTime FileModificationTimeUtc
    {
      get { return File.GetLastWriteTimeUtc(myPath); }
    }
        
    /// <summary>
    /// The base path is treated as a file, so its directory is used. For example, "src/a.cs"
    /// resolved against "C:\p\x.csproj" gives "C:\p\src/a.cs". When GetDirectoryName returns null,
    /// as it does for a root, the base itself is used. A path that is already rooted is returned
    /// unchanged by Path.Combine.
    /// </summary>
    public MsBuildPath EnsureAbsolute(string basePath)
    {
      var dir = Path.GetDirectoryName(basePath) ?? basePath;
      return new MsBuildPath(Path.Combine(dir, myPath));
    }

    public MsBuildPath EnsureAbsolute(MsBuildPath basePath)
    {
      return EnsureAbsolute(basePath.FullPath);
    }

    public string Combine(string otherPath)
    {
      return Path.Combine(myPath, otherPath);
    }

    #region Object

    public bool Equals(MsBuildPath other)
    {
      if (ReferenceEquals(null, other))
        return false;
      if (ReferenceEquals(this, other))
        return true;
      // The comparison is ordinal and case-sensitive, which matches GetHashCode.
      return string.Equals(myPath, other.myPath);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      // Checking the exact runtime type keeps equality symmetric when a subclass is involved.
      if (obj.GetType() != GetType())
        return false;
      return Equals((MsBuildPath) obj);
    }

    public override int GetHashCode()
    {
      return myPath.GetHashCode();
    }

    public override string ToString()
    {
      return myPath;
    }

    #endregion
  }
}
