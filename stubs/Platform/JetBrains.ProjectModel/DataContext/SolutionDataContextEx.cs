// Stand-in for the IDE platform's data contexts (JetBrains.ProjectModel.DataContext: a data context of a solution).
// Plain: it reaches the solution's components and gives the solution as its data.
using JetBrains.Application.DataContext;

namespace JetBrains.ProjectModel.DataContext
{
  public static class SolutionDataContextEx
  {
    public static IDataContext ToDataContext(this ISolution solution) => new SolutionDataContext(solution);

    private sealed class SolutionDataContext : IDataContext
    {
      private readonly ISolution mySolution;

      public SolutionDataContext(ISolution solution)
      {
        mySolution = solution;
      }

      public T GetData<T>(DataConstant<T> key) where T : class => ReferenceEquals(key, ProjectModelDataConstants.SOLUTION) ? mySolution as T : null;

      public T TryGetComponent<T>() where T : class => (mySolution as Application.Components.ComponentContainer)?.TryGetComponent<T>();
    }
  }
}
