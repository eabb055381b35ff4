// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.PsiModule). Plain: the name, framework and project (or
// assembly) given to it.
using JetBrains.ProjectModel;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.ReSharper.Psi
{
  public class PsiModule : IPsiModule
  {
    public PsiModule(string name, TargetFrameworkId targetFrameworkId)
    {
      Name = name;
      TargetFrameworkId = targetFrameworkId;
    }

    /// <summary>The module of a project (or an assembly).</summary>
    public PsiModule(string name, IModule containingProjectModule)
    {
      Name = name;
      ContainingProjectModule = containingProjectModule;
    }

    public string Name { get; }
    public TargetFrameworkId TargetFrameworkId { get; }
    public IModule ContainingProjectModule { get; }
    public override string ToString() => Name;
  }
}
