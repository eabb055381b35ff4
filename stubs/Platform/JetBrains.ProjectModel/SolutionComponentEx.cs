// Stand-in for the IDE platform's project model (JetBrains.ProjectModel: a solution component that may be absent).
using JetBrains.Application.Components;

namespace JetBrains.ProjectModel
{
  public static class SolutionComponentEx
  {
    public static T TryGetComponent<T>(this ISolution solution) where T : class => ((IComponentContainer) solution).TryGetComponent<T>();
  }
}
