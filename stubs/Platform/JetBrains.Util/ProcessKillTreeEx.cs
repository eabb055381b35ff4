// Stand-in for the maker's utility library (process-tree extension of JetBrains.Util): kills a process together
// with the processes it started.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace JetBrains.Util
{
  public static class ProcessKillTreeEx
  {
    /// <summary>Kills the children first (found through /proc where there is one), then the process.</summary>
    public static void KillTree(this Process process)
    {
      foreach (var childId in GetChildIds(process.Id))
      {
        try
        {
          Process.GetProcessById(childId).KillTree();
        }
        catch (System.ArgumentException)
        {
          // exited meanwhile
        }
      }
      if (!process.HasExited)
        process.Kill();
    }

    private static IEnumerable<int> GetChildIds(int parentId)
    {
      if (!Directory.Exists("/proc")) yield break;
      foreach (var directory in Directory.GetDirectories("/proc"))
      {
        if (!int.TryParse(Path.GetFileName(directory), out var id)) continue;
        string stat;
        try
        {
          stat = File.ReadAllText(Path.Combine(directory, "stat"));
        }
        catch (IOException)
        {
          continue;
        }
        // "pid (name) state ppid ...": the name may hold spaces, so fields are read after its closing parenthesis.
        var fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
        if (fields.Length > 1 && int.TryParse(fields[1], out var ppid) && ppid == parentId)
          yield return id;
      }
    }
  }
}
