// Stand-in for the IDE platform's project-model data keys (JetBrains.ProjectModel.DataContext.ProjectModelDataConstants):
// the solution, project and selected project-model elements (or assembly references) an action works on.
using JetBrains.Application.DataContext;

namespace JetBrains.ProjectModel.DataContext
{
  public static class ProjectModelDataConstants
  {
    public static readonly DataConstant<ISolution> SOLUTION = new DataConstant<ISolution>("SOLUTION");
    public static readonly DataConstant<IProject> PROJECT = new DataConstant<IProject>("PROJECT");
    public static readonly DataConstant<IProjectModelElement[]> PROJECT_MODEL_ELEMENTS = new DataConstant<IProjectModelElement[]>("PROJECT_MODEL_ELEMENTS");

    public static readonly DataConstant<JetBrains.ProjectModel.Model2.Assemblies.Interfaces.IAssemblyToAssemblyReference[]> ASSEMBLY_TO_ASSEMBLY_REFERENCES =
      new DataConstant<JetBrains.ProjectModel.Model2.Assemblies.Interfaces.IAssemblyToAssemblyReference[]>("ASSEMBLY_TO_ASSEMBLY_REFERENCES");
  }
}
