// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.PsiModule). Plain: the name and framework given to it.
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

    public string Name { get; }
    public TargetFrameworkId TargetFrameworkId { get; }
  }
}
