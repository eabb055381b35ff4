/*
 * Wraps a path string that is never null after construction. It exposes System.IO.Path and File
 * helpers on that string and gives value equality on its exact text.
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
      // Null becomes empty, so IsEmpty and the Path helpers always work on a non-null string.
      myPath = path ?? "";
    }

    public string FullPath => myPath;
    public string Directory => Path.GetDirectoryName(myPath);
    public bool IsEmpty => string.IsNullOrEmpty(myPath);
    public string Name => Path.GetFileName(myPath);
    public string NameWithoutExtension => Path.GetFileNameWithoutExtension(myPath);
    public string ExtensionWithDot => Path.GetExtension(myPath);
    public bool ExistsFile => !IsEmpty && File.Exists(myPath);
    /// <summary>
    /// System.IO is spelled out because the Directory property hides the class name here.
    /// </summary>
    public bool ExistsDirectory => !IsEmpty && System.IO.Directory.Exists(myPath);
    public DateTime FileModificationTimeUtc => File.GetLastWriteTimeUtc(myPath);

    /// <summary>
    /// This method treat basePath as file and get his directory.
    /// </summary>
    public MsBuildPath EnsureAbsolute(string basePath)
    {
      // GetDirectoryName gives null for a root such as C:\, so the base is then used as is. For
      // example, base C:\proj\a.csproj with myPath src\x.cs yields C:\proj\src\x.cs. An already
      // rooted myPath comes back unchanged from Path.Combine.
      var directory = Path.GetDirectoryName(basePath) ?? basePath;
      return new MsBuildPath(Path.Combine(directory, myPath));
    }

    public MsBuildPath EnsureAbsolute(MsBuildPath basePath)
    {
      return EnsureAbsolute(basePath.FullPath);
    }

    public string Combine(string otherPath)
    {
      return Path.Combine(myPath, otherPath);
    }

    public bool Equals(MsBuildPath other)
    {
      if (other == null)
        return false;
      if (ReferenceEquals(this, other))
        return true;
      // Ordinal, case-sensitive comparison: paths that differ only in letter case or separator
      // style are unequal.
      return string.Equals(myPath, other.myPath);
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      if (ReferenceEquals(this, obj))
        return true;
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
  }
}
