// Stand-in for the IDE platform's build outputs (JetBrains.ProjectModel.Build.OutputAssemblies): which project builds
// an assembly. Plain: a project builds the assembly named as its output assembly.
using System.Linq;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;

namespace JetBrains.ProjectModel.Build
{
  [SolutionComponent]
  public class OutputAssemblies
  {
    private readonly ISolution mySolution;

    public OutputAssemblies(ISolution solution)
    {
      mySolution = solution;
    }

    public IProject GetProjectByOutputAssembly(IAssembly assembly) =>
      mySolution.GetAllProjects().OfType<JetBrains.ProjectModel.Impl.ProjectImpl>().FirstOrDefault(project => project.IsValid() && project.OutputAssemblyName == assembly.AssemblyName.Name);
  }
}
