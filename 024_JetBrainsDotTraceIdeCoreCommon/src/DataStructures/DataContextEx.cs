using System;
using JetBrains.Application.DataContext;

namespace JetBrains.DotTrace.DataStructures
{
  public static class DataContextEx
  {
    /// <summary>
    /// The profiler's component that the data context reaches; throws when it reaches none.
    /// </summary>
    public static T GetDotTraceComponent<T>(this IDataContext dataContext) where T : class =>
      dataContext.TryGetComponent<T>() ?? throw new InvalidOperationException("No component " + typeof(T).Name + " in the data context");
  }
}
