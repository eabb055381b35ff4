using JetBrains.Annotations;

namespace Debugger.Common.OutputAssemblies
{
  /// <summary>
  /// An assembly that a project of the user's solution builds: its name, where it is written and the project's
  /// directory.
  /// </summary>
  public class DebuggerOutputAssemblyInfo
  {
    public DebuggerOutputAssemblyInfo([NotNull] string assemblyName, [NotNull] string location, [CanBeNull] string projectDirectory)
    {
      AssemblyName = assemblyName;
      Location = location;
      ProjectDirectory = projectDirectory;
    }

    [NotNull] public string AssemblyName { get; }
    [NotNull] public string Location { get; }
    [CanBeNull] public string ProjectDirectory { get; }
  }
}
