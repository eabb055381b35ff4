using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Util;

namespace Debugger.Common.Utils
{
  public static class DirectoryDocumentsUtil
  {
    /// <summary>
    /// Full paths of the files under the directory and its subdirectories, read on a pool thread. Hidden folders (a
    /// leading '.') and folders that can't be read are skipped.
    /// </summary>
    [NotNull]
    public static Task<IEnumerable<string>> GetAllDocumentNamesForDirectoryAsync([NotNull] this FileSystemPath directory) =>
      Task.Run(() => (IEnumerable<string>) CollectFiles(directory.FullPath).ToList());

    private static IEnumerable<string> CollectFiles(string root)
    {
      var pending = new Stack<string>();
      pending.Push(root);
      while (pending.Count > 0)
      {
        var directory = pending.Pop();
        string[] files, subdirectories;
        try
        {
          files = Directory.GetFiles(directory);
          subdirectories = Directory.GetDirectories(directory);
        }
        catch (IOException) { continue; }
        catch (System.UnauthorizedAccessException) { continue; }

        foreach (var file in files)
          yield return file;
        foreach (var subdirectory in subdirectories)
          if (!Path.GetFileName(subdirectory).StartsWith("."))
            pending.Push(subdirectory);
      }
    }
  }
}
