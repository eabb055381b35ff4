// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IPsiModule): the project or assembly code belongs to.
using JetBrains.ProjectModel;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.ReSharper.Psi
{
  public interface IPsiModule
  {
    /// <summary>The name of the assembly it builds.</summary>
    string Name { get; }

    TargetFrameworkId TargetFrameworkId { get; }

    /// <summary>The project or assembly the module is made from.</summary>
    IModule ContainingProjectModule { get; }
  }
}
