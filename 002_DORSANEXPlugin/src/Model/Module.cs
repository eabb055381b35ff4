using System;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Util;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// A loaded module by MVID and path; the id is set once the module is stored.
  /// </summary>
  public class Module
  {
    public Module(Guid mvid, FileSystemPath path)
    {
      MVID = mvid;
      Path = path;
    }

    public ModuleId Id { get; set; }
    public Guid MVID { get; }
    public FileSystemPath Path { get; }

    public override string ToString() => Path.Name;
  }
}
