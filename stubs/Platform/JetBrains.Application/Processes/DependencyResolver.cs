// Stand-in for the IDE platform's processes (JetBrains.Application.Processes.DependencyResolver): the files that an
// assembly loaded into another process needs beside it. Working: the assemblies it references, and theirs in turn,
// that lie in its folder; the runtime's own are found by the other process itself.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using JetBrains.Util;

namespace JetBrains.Application.Processes
{
  public class DependencyResolver
  {
    public IReadOnlyList<FileSystemPath> GetDependencies(Assembly assembly)
    {
      var folder = Path.GetDirectoryName(assembly.Location);
      var found = new List<FileSystemPath>();
      var seen = new HashSet<string> {assembly.GetName().Name};
      var pending = new Queue<Assembly>(new[] {assembly});
      while (pending.Count > 0)
      {
        foreach (var reference in pending.Dequeue().GetReferencedAssemblies())
        {
          var file = Path.Combine(folder, reference.Name + ".dll");
          if (!seen.Add(reference.Name) || !File.Exists(file))
            continue;
          found.Add(FileSystemPath.Parse(file));
          pending.Enqueue(Assembly.LoadFrom(file));
        }
      }
      return found;
    }
  }
}
