/*
 * Recursive project-model visitor that gathers the user-visible projects found under the visited
 * elements, including projects nested in solution folders, into a hash set so each project is kept
 * once. It descends only through folders that are themselves projects and ignores files and
 * references, so referenced projects are not followed.
 */
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Impl;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ProjectModel.References.Impl;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Util
{
  internal class SimpleProjectsVisitor : RecursiveProjectVisitor
  {
    private readonly JetHashSet<IProject> myResults = JetHashSet<IProject>.NewInstance();

    public JetHashSet<IProject> Results
    {
      get
      {
        return myResults;
      }
    }

    public override void VisitProject(IProject project)
    {
      // Children are visited before this project is checked and added.
      base.VisitProject(project);
      if (project.IsProjectFromUserView())
        Results.Add(project);
    }

    public override void VisitProjectFolder(IProjectFolder projectFolder)
    {
      if (!(projectFolder is IProject)) return;
      base.VisitProjectFolder(projectFolder);
    }

    public override void VisitProjectFile(IProjectFile projectFile)
    {
    }

    public override void VisitProjectSdkReference(SdkReferenceImpl sdkReferenceImpl)
    {
    }

    public override void VisitProjectToProjectReference(IProjectToProjectReference reference)
    {
    }

    public override void VisitAssemblyToAssemblyReference(IAssemblyToAssemblyReference reference)
    {
    }
  }
}
