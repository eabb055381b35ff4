// Stand-in for the maker's utility library (JetBrains.Util.RelativePath): a path relative to some folder.
namespace JetBrains.Util
{
  public sealed class RelativePath
  {
    private RelativePath(string path)
    {
      FullPath = path;
    }

    public static readonly RelativePath Empty = new RelativePath("");

    public string FullPath { get; }

    /// <summary>The last name of the path.</summary>
    public string Name => System.IO.Path.GetFileName(FullPath);

    public RelativePath Combine(string name) => this / name;

    public static RelativePath Parse(string path) => new RelativePath(path.Replace(FileSystemPath.PathSeparatorChar == '/' ? '\\' : '/', FileSystemPath.PathSeparatorChar));

    public static explicit operator RelativePath(string path) => Parse(path);

    /// <summary>The path with a name added below it.</summary>
    public static RelativePath operator /(RelativePath path, string name) =>
      new RelativePath(path.FullPath.Length == 0 ? name : path.FullPath + FileSystemPath.PathSeparatorChar + name);

    /// <summary>The extension of the path's last name, without the dot.</summary>
    public string ExtensionNoDot => System.IO.Path.GetExtension(FullPath).TrimStart('.');

    public override string ToString() => FullPath;

    public static RelativePath TryParse(string path) => string.IsNullOrEmpty(path) ? null : Parse(path);
  }
}
