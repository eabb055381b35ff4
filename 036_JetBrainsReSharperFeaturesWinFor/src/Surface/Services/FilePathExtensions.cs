using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services
{
  public static class FilePathExtensions
  {
    public static FileSystemPath ToFileSystemPath(this FilePath path) => FileSystemPath.Parse(path.Path);
    
    public static RelativePath TryGetRelativePath(this FilePath path, FileSystemPath relativeTo)
    {
      // Returns null for a relative path. An absolute path is made relative to the given base.
      return path.IsRelative ? null : FileSystemPath.Parse(path.Path).MakeRelativeTo(relativeTo);
    }
      
    public static FilePath ToFilePath(this FileSystemPath path) => new FilePath(path.FullPath, false);
    
    public static FilePath ToFilePath(this RelativePath path) => new FilePath(path.FullPath, true);
  }
}
