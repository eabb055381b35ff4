// Stand-in for the IDE platform's project model assemblies (JetBrains.ProjectModel.Model2.Assemblies.Interfaces): the
// assemblies a solution knows (project outputs, referenced files) by name, with their files and references. Plain:
// they hold what they are given. Here, not in stubs/Platform, because they name the metadata reader's assembly names.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util;

namespace JetBrains.ProjectModel.Model2.Assemblies.Interfaces
{
  using JetBrains.Metadata.Utils;

  /// <summary>An assembly the solution knows: a project's output or a referenced file.</summary>
  public interface IAssembly : IModule
  {
    Guid Mvid { get; }
    AssemblyNameInfo AssemblyName { get; }
    IEnumerable<IAssemblyFile> GetFiles();
    IEnumerable<IAssemblyToAssemblyReferenceWithTarget> GetAssemblyReferences(object resolveContext);
  }

  public interface IAssemblyFile
  {
    FileSystemPath Location { get; }
  }

  /// <summary>A reference of one assembly to another with its target (the project visitors see it as the plain
  /// <see cref="IAssemblyToAssemblyReference"/> of stubs/Platform).</summary>
  public interface IAssemblyToAssemblyReferenceWithTarget : IAssemblyToAssemblyReference
  {
    IAssemblyReferenceTarget ReferenceTarget { get; }

    /// <summary>The referenced assembly, or null when the solution doesn't know it.</summary>
    IAssembly GetModuleToAssemblyResolveResult();
  }

  public interface IAssemblyReferenceTarget
  {
    AssemblyNameInfo AssemblyName { get; }
  }
}

namespace JetBrains.ProjectModel.Model2.Assemblies.Interfaces
{
  using JetBrains.Metadata.Utils;

  /// <summary>An assembly known by name, with its files and the assemblies it references.</summary>
  public class SolutionAssembly : IAssembly, IAssemblyReferenceTarget
  {
    private readonly List<IAssemblyFile> myFiles = new List<IAssemblyFile>();
    private readonly List<IAssemblyToAssemblyReferenceWithTarget> myReferences = new List<IAssemblyToAssemblyReferenceWithTarget>();

    public SolutionAssembly(ISolution solution, AssemblyNameInfo name, Guid mvid, params FileSystemPath[] files)
    {
      Solution = solution;
      AssemblyName = name;
      Mvid = mvid;
      myFiles.AddRange(files.Select(file => new AssemblyFile(file)));
    }

    public ISolution Solution { get; }
    public string Name => AssemblyName.Name;
    public Guid Mvid { get; }
    public AssemblyNameInfo AssemblyName { get; }
    public ISolution GetSolution() => Solution;
    public bool IsValid() => true;
    public IProjectModelElementPointer CreatePointer() => new AssemblyPointer(this);
    public void Accept(ProjectVisitor visitor) { }
    public IEnumerable<IAssemblyFile> GetFiles() => myFiles;
    public IEnumerable<IAssemblyToAssemblyReferenceWithTarget> GetAssemblyReferences(object resolveContext) => myReferences;

    /// <summary>References the assembly of the name; the resolved one, when the solution knows it.</summary>
    public void AddReference(AssemblyNameInfo target, IAssembly resolved) => myReferences.Add(new AssemblyReference(target, resolved));

    public override string ToString() => Name;

    private sealed class AssemblyFile : IAssemblyFile
    {
      public AssemblyFile(FileSystemPath location) { Location = location; }
      public FileSystemPath Location { get; }
    }

    private sealed class AssemblyPointer : IProjectModelElementPointer
    {
      private readonly IAssembly myAssembly;
      public AssemblyPointer(IAssembly assembly) { myAssembly = assembly; }
      public IProjectModelElement GetValidProjectElement(ISolution solution) => myAssembly;
    }

    private sealed class AssemblyReference : IAssemblyToAssemblyReferenceWithTarget, IAssemblyReferenceTarget
    {
      private readonly IAssembly myResolved;

      public AssemblyReference(AssemblyNameInfo target, IAssembly resolved)
      {
        AssemblyName = target;
        myResolved = resolved;
      }

      public AssemblyNameInfo AssemblyName { get; }
      public IAssemblyReferenceTarget ReferenceTarget => this;
      public IAssembly GetModuleToAssemblyResolveResult() => myResolved;
    }
  }
}
