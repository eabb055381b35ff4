// Stand-in for the IDE platform's build script (JetBrains.Application.BuildScript.Solution.AllAssembliesOnEverything):
// the assemblies of every package of the build. Plain data.
using System.Collections.Generic;
using System.Reflection;

namespace JetBrains.Application.BuildScript.Solution
{
  public sealed class AllAssembliesOnEverything
  {
    public AllAssembliesOnEverything(IEnumerable<Assembly> assemblies)
    {
      Assemblies = new List<Assembly>(assemblies);
    }

    public IReadOnlyList<Assembly> Assemblies { get; }
  }
}
