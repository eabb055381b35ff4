// Stand-in for the maker's utility library (JetBrains.Util.FileSystemPath): an immutable file-system path over
// System.IO, with the queries and file operations the parts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JetBrains.Util
{
  public enum FileSystemPathInternStrategy
  {
    INTERN,
  }

  public sealed class FileSystemPath : IEquatable<FileSystemPath>, IComparable<FileSystemPath>
  {
    public static readonly FileSystemPath Empty = new FileSystemPath("");

    private static readonly StringComparer ourComparer = FileSystemDefinition.PathStringEquality;

    private FileSystemPath(string path)
    {
      FullPath = path;
    }

    public enum Existence
    {
      Missing,
      File,
      Directory,
    }

    public static char PathSeparatorChar => Path.DirectorySeparatorChar;

    public string FullPath { get; }

    public bool IsEmpty => FullPath.Length == 0;

    public bool IsAbsolute => !IsEmpty && Path.IsPathRooted(FullPath);

    public string Name => IsEmpty ? "" : Path.GetFileName(FullPath);

    public string NameWithoutExtension => IsEmpty ? "" : Path.GetFileNameWithoutExtension(FullPath);

    public string ExtensionWithDot => IsEmpty ? "" : Path.GetExtension(FullPath);

    public string ExtensionNoDot => ExtensionWithDot.TrimStart('.');

    public FileSystemPath Directory
    {
      get
      {
        if (IsEmpty) return Empty;
        var parent = Path.GetDirectoryName(FullPath);
        return parent == null ? Empty : new FileSystemPath(parent);
      }
    }

    public FileSystemPath Parent => Directory;

    public Existence Exists => ExistsFile ? Existence.File : ExistsDirectory ? Existence.Directory : Existence.Missing;

    public bool ExistsFile => !IsEmpty && File.Exists(FullPath);

    public bool ExistsDirectory => !IsEmpty && System.IO.Directory.Exists(FullPath);


    public static FileSystemPath Parse(string path, FileSystemPathInternStrategy strategy = FileSystemPathInternStrategy.INTERN)
    {
      var result = TryParse(path, strategy);
      if (result.IsEmpty && !string.IsNullOrEmpty(path))
        throw new ArgumentException("Invalid path: " + path, nameof(path));
      return result;
    }

    /// <summary>An empty path where the text is null, empty or not a valid path.</summary>
    public static FileSystemPath TryParse(string path, FileSystemPathInternStrategy strategy = FileSystemPathInternStrategy.INTERN)
    {
      if (string.IsNullOrWhiteSpace(path)) return Empty;
      if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) return Empty;
      var normalized = path.Replace(Path.DirectorySeparatorChar == '/' ? '\\' : '/', Path.DirectorySeparatorChar);
      if (normalized.Length > 1 && normalized.EndsWith(Path.DirectorySeparatorChar.ToString()) && !normalized.EndsWith(":" + Path.DirectorySeparatorChar))
        normalized = normalized.TrimEnd(Path.DirectorySeparatorChar);
      if (normalized.Length == 0) normalized = Path.DirectorySeparatorChar.ToString();
      try
      {
        if (Path.IsPathRooted(normalized))
          normalized = Path.GetFullPath(normalized);
      }
      catch (Exception)
      {
        return Empty;
      }
      return new FileSystemPath(normalized);
    }

    /// <summary>The path as the file system takes it.</summary>
    public string FileAccessPath => FullPath;

    public static FileSystemPath operator /(FileSystemPath path, string relativePath) => path.Combine(relativePath);

    public FileSystemPath Combine(string relativePath)
    {
      if (string.IsNullOrEmpty(relativePath)) return this;
      return TryParse(IsEmpty ? relativePath : Path.Combine(FullPath, relativePath));
    }

    public FileSystemPath ChangeExtension(string extension) => TryParse(Path.ChangeExtension(FullPath, extension));

    public bool IsPrefixOf(FileSystemPath other)
    {
      if (IsEmpty || other.IsEmpty) return false;
      if (Equals(other)) return true;
      var prefix = FullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? FullPath : FullPath + Path.DirectorySeparatorChar;
      return other.FullPath.StartsWith(prefix, ourComparer == StringComparer.Ordinal ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    public IList<FileSystemPath> GetChildFiles(string mask = "*")
    {
      if (!ExistsDirectory) return new List<FileSystemPath>();
      return System.IO.Directory.GetFiles(FullPath, mask).Select(p => new FileSystemPath(p)).ToList();
    }

    public IList<FileSystemPath> GetChildDirectories(string mask = "*")
    {
      if (!ExistsDirectory) return new List<FileSystemPath>();
      return System.IO.Directory.GetDirectories(FullPath, mask).Select(p => new FileSystemPath(p)).ToList();
    }

    /// <summary>Kept to whole microseconds, the finest time Mono can set on a file, so that a time read back
    /// equals the time that was set.</summary>
    public DateTime FileModificationTimeUtc
    {
      get
      {
        var time = File.GetLastWriteTimeUtc(FullPath);
        return time.AddTicks(-(time.Ticks % 10));
      }
      set => File.SetLastWriteTimeUtc(FullPath, value);
    }

    /// <summary>The path with the text appended to its last name.</summary>
    public FileSystemPath AddSuffix(string suffix) => TryParse(FullPath + suffix);

    /// <summary>False for an empty path and, off Windows, for a path with a drive letter.</summary>
    public bool IsValidOnCurrentOS => !IsEmpty && (Path.DirectorySeparatorChar == '\\' || !(FullPath.Length >= 2 && FullPath[1] == ':'));

    /// <summary>A Windows path rooted at the drive's root without a drive letter ("\dir\file").</summary>
    public bool IsRelativeToDriveRoot() => Path.DirectorySeparatorChar == '\\' && FullPath.StartsWith("\\") && !FullPath.StartsWith("\\\\");

    public FileSystemPath MakeAbsoluteBasedOn(FileSystemPath basePath) => IsAbsolute ? this : basePath.Combine(FullPath);

    public bool StartsWith(FileSystemPath prefix) => prefix.IsPrefixOf(this);

    /// <summary>The rest of the path after the prefix, as a relative path; the path itself when the prefix is not one.</summary>
    public FileSystemPath RemovePrefix(FileSystemPath prefix)
    {
      if (!prefix.IsPrefixOf(this)) return this;
      return new FileSystemPath(FullPath.Substring(prefix.FullPath.Length).TrimStart(Path.DirectorySeparatorChar));
    }

    /// <summary>The files and folders directly inside the folder whose names match the mask.</summary>
    public IList<FileSystemPath> GetChildren(string mask = "*") =>
      ExistsDirectory ? System.IO.Directory.GetFileSystemEntries(FullPath, mask).Select(p => new FileSystemPath(p)).ToList() : new List<FileSystemPath>();

    /// <summary>A relative path is taken from the current folder.</summary>
    public FileSystemPath GetAbsolutePath() => IsEmpty || IsAbsolute ? this : TryParse(Path.GetFullPath(FullPath));

    /// <summary>Moves the file or folder to <paramref name="destination"/>.</summary>
    public void Move(FileSystemPath destination)
    {
      if (ExistsDirectory) System.IO.Directory.Move(FullPath, destination.FullPath);
      else File.Move(FullPath, destination.FullPath);
    }

    public void CreateDirectory()
    {
      System.IO.Directory.CreateDirectory(FullPath);
    }

    public void DeleteFile()
    {
      if (ExistsFile) File.Delete(FullPath);
    }

    public bool Equals(FileSystemPath other) => !ReferenceEquals(other, null) && ourComparer.Equals(FullPath, other.FullPath);
    public override bool Equals(object obj) => Equals(obj as FileSystemPath);
    public override int GetHashCode() => ourComparer.GetHashCode(FullPath);
    public int CompareTo(FileSystemPath other) => ourComparer.Compare(FullPath, other?.FullPath ?? "");
    public static bool operator ==(FileSystemPath a, FileSystemPath b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
    public static bool operator !=(FileSystemPath a, FileSystemPath b) => !(a == b);

    public override string ToString() => FullPath;
  }
}
