// Stand-in for the maker's utility library (JetBrains.Util.FileSystemUtil): the final path of a file with every
// symbolic link on the way resolved (realpath on Unix; on Windows the path made absolute).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace JetBrains.Util
{
  public static class FileSystemUtil
  {
    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr realpath(string path, IntPtr resolvedPath);

    [DllImport("libc")]
    private static extern void free(IntPtr pointer);

    /// <summary>Throws FileNotFoundException (or DirectoryNotFoundException) where the path does not exist.</summary>
    public static FileSystemPath GetFinalPathName(FileSystemPath path)
    {
      if (!File.Exists(path.FullPath))
      {
        if (!Directory.Exists(path.FullPath)) throw new FileNotFoundException("No such file", path.FullPath);
      }
      if (Path.DirectorySeparatorChar == '\\')
        return FileSystemPath.Parse(Path.GetFullPath(path.FullPath));

      var resolved = realpath(path.FullPath, IntPtr.Zero);
      if (resolved == IntPtr.Zero) throw new FileNotFoundException("Cannot resolve path", path.FullPath);
      try
      {
        return FileSystemPath.Parse(Marshal.PtrToStringAnsi(resolved));
      }
      finally
      {
        free(resolved);
      }
    }
  }
}
