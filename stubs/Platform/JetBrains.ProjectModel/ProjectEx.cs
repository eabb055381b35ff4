// Stand-in for the IDE platform's project model (a project and the assembly it builds). Plain data.
namespace JetBrains.ProjectModel
{
  public static class ProjectEx
  {
    /// <summary>The name of the assembly the project builds; its name for another project.</summary>
    public static string GetOutputAssemblyName(this IProject project) => (project as Project)?.OutputAssemblyName ?? project.Name;

    /// <summary>The assembly file the project builds; null when not known.</summary>
    public static Util.FileSystemPath GetOutputFilePath(this IProject project) => (project as Project)?.OutputFilePath;
  }
}
