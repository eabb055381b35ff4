// Stand-in for the maker's utility library (JetBrains.Util.FileSystemPathEx, FileSystemPathOpenEx): deleting,
// reading and writing the file or folder that a FileSystemPath names, and relative paths.
using System;
using System.IO;

namespace JetBrains.Util
{
  public static class FileSystemPathEx
  {
    public static bool IsPrefixOf(FileSystemPath prefix, FileSystemPath path) => prefix.IsPrefixOf(path);

    /// <summary>Opens the file as text and hands the reader to the action.</summary>
    public static void ReadTextStream(this FileSystemPath path, System.Action<System.IO.StreamReader> action)
    {
      using (var reader = new System.IO.StreamReader(path.FullPath))
        action(reader);
    }

    public static bool IsNullOrEmpty(this FileSystemPath path) => path == null || path.IsEmpty;

    /// <summary>The path in quotes where it holds a space.</summary>
    public static string QuoteIfNeeded(this FileSystemPath path) => path.FullPath.QuoteIfNeeded();

    /// <summary>Whether the path is a valid one and names a file that exists.</summary>
    public static bool IsValidAndExistFile(this FileSystemPath path) => !path.IsNullOrEmpty() && path.ExistsFile;

    /// <summary>Whether the path is a valid one and names a file, asking the check given whether it exists.</summary>
    public static bool IsValidAndExistFile(this FileSystemPath path, System.Func<FileSystemPath, bool> exists) => !path.IsNullOrEmpty() && exists(path);

    /// <summary>The path seen from the folder, with ".." where it leaves it; a relative path stays as it is.</summary>
    public static RelativePath MakeRelativeTo(this FileSystemPath path, FileSystemPath baseFolder)
    {
      if (!path.IsAbsolute || !baseFolder.IsAbsolute)
        return RelativePath.Parse(path.FullPath);
      var baseUri = new Uri(baseFolder.FullPath.TrimEnd(FileSystemPath.PathSeparatorChar) + FileSystemPath.PathSeparatorChar);
      return RelativePath.Parse(Uri.UnescapeDataString(baseUri.MakeRelativeUri(new Uri(path.FullPath)).ToString()));
    }

    /// <summary>The reader's result on the file's content.</summary>
    public static T ReadStream<T>(this FileSystemPath path, Func<Stream, T> reader)
    {
      using (var stream = File.OpenRead(path.FullPath))
        return reader(stream);
    }

    /// <summary>Deletes the files and folders in the folder, which stays.</summary>
    public static void DeleteChildren(this FileSystemPath path)
    {
      foreach (var file in Directory.GetFiles(path.FullPath)) File.Delete(file);
      foreach (var folder in Directory.GetDirectories(path.FullPath)) Directory.Delete(folder, true);
    }

    /// <summary>Deletes the file, or the folder with all it holds; nothing where the path is missing.</summary>
    public static void Delete(this FileSystemPath path)
    {
      if (path.ExistsFile) File.Delete(path.FullPath);
      else if (path.ExistsDirectory) Directory.Delete(path.FullPath, true);
    }

    public static string PathWithCurrentPlatformSeparators(this FileSystemPath path) =>
      path.FullPath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);

    public static bool EndsWith(this FileSystemPath path, RelativePath suffix) =>
      suffix != null && !path.IsNullOrEmpty() && (path.FullPath == suffix.FullPath ||
        path.FullPath.EndsWith(FileSystemPath.PathSeparatorChar + suffix.FullPath, System.StringComparison.OrdinalIgnoreCase));

    public static void AssertIsAbsolute(this FileSystemPath path)
    {
      if (!path.IsAbsolute) throw new System.InvalidOperationException($"The path {path} is not absolute");
    }

    public static void AssertIsOSCompatible(this FileSystemPath path)
    {
      if (!path.IsValidOnCurrentOS) throw new System.InvalidOperationException($"The path {path} is not valid on this system");
    }
  }

  public static class FileSystemPathOpenEx
  {
    public static void ReadStream(this FileSystemPath path, Action<Stream> action)
    {
      using (var stream = File.OpenRead(path.FullPath))
        action(stream);
    }

    public static byte[] ReadAllBytes(this FileSystemPath path) => File.ReadAllBytes(path.FullPath);

    public static void WriteAllBytes(this FileSystemPath path, byte[] bytes) => File.WriteAllBytes(path.FullPath, bytes);

    /// <summary>The file's text, read in the encoding its byte order mark names (UTF-8 without one), and that encoding.</summary>
    public static (string Text, System.Text.Encoding Encoding) ReadAllText2(this FileSystemPath path)
    {
      using (var reader = new StreamReader(path.FullPath, System.Text.Encoding.UTF8, true))
      {
        var text = reader.ReadToEnd();
        return (text, reader.CurrentEncoding);
      }
    }

    /// <summary>Creates or truncates the file.</summary>
    public static Stream OpenFileForWriting(this FileSystemPath path) => File.Create(path.FullPath);
  }
}
