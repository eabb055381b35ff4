using System;
using System.Collections.Generic;
using JetBrains.Util;

namespace Mono.Debugging.Client
{
  public interface IFilePathTranslator
  {
    FileSystemPath TranslateRealPath(FileSystemPath filename, Func<FileSystemPath, bool> condition);
    FileSystemPath TranslateSymbolPath(FileSystemPath filename, Func<FileSystemPath, bool> condition);
    void AddRemappingLocationRoot(FileSystemPath symbolPath, FileSystemPath realPath);
  }

  public class FilePathTranslator : IFilePathTranslator
  {
    /// <summary>
    /// The key is the local root and the value is the remote root; Add throws if the same local
    /// root is added twice.
    /// </summary>
    private readonly Dictionary<FileSystemPath, FileSystemPath> myRemappingLocationRoots = new Dictionary<FileSystemPath, FileSystemPath>();


    /// <summary>
    /// Translate local path to path on remote machine (used for symbol path).
    /// Return `null` if `condition` callback returns `false` for input and all output paths.
    /// </summary>
    public virtual FileSystemPath TranslateRealPath(FileSystemPath filename, Func<FileSystemPath, bool> condition)
    {
      // The path is returned unchanged if it already meets the condition; otherwise each root is
      // tried in dictionary order and the first match is returned.
      if (condition(filename)) return filename;


      foreach (var pair in myRemappingLocationRoots)
      {
        var localRoot = pair.Key;
        var remoteRoot = pair.Value;
        if (!filename.StartsWith(remoteRoot)) continue;


        // The remainder after the root is appended to the other root; for example, remote "/r"
        // with local "C:\l" maps "/r/a.cs" to "C:\l/a.cs" before parsing.
        var resultPathText = localRoot + filename.FullPath.Substring(remoteRoot.FullPath.Length);
        var resultPath = FileSystemPath.TryParse(resultPathText);
        if (condition(resultPath)) return resultPath;
      }

      return null;
    }

    /// <summary>
    /// Translate remote path on remote machine to path on local machine (used for real path).
    /// Return `null` if `condition` callback returns `false` for input and all output paths.
    /// </summary>
    public virtual FileSystemPath TranslateSymbolPath(FileSystemPath filename, Func<FileSystemPath, bool> condition)
    {
      if (condition(filename)) return filename;


      foreach (var pair in myRemappingLocationRoots)
      {
        var localRoot = pair.Key;
        var remoteRoot = pair.Value;
        if (!filename.StartsWith(localRoot)) continue;


        var resultPathText = remoteRoot + filename.FullPath.Substring(localRoot.FullPath.Length);
        var resultPath = FileSystemPath.TryParse(resultPathText);
        if (condition(resultPath)) return resultPath;
      }

      return null;
    }

    public void AddRemappingLocationRoot(FileSystemPath symbolPath, FileSystemPath realPath)
      => myRemappingLocationRoots.Add(symbolPath, realPath);
  }
}
