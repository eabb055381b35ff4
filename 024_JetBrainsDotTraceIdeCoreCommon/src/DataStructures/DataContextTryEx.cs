using JetBrains.Application.DataContext;

namespace JetBrains.DotTrace.DataStructures
{
  public static class DataContextTryEx
  {
    /// <summary>The profiler's component that the data context reaches; null when it reaches none.</summary>
    public static T TryGetDotTraceComponent<T>(this IDataContext dataContext) where T : class => dataContext.TryGetComponent<T>();
  }
}
