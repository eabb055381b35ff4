// Stand-in for the IDE platform's project model (JetBrains.ProjectModel.DataContext): the data context of a solution
// or project, as settings take it. Plain: a context with no rules of its own.
using System;
using JetBrains.Application.DataContext;
using JetBrains.Lifetimes;

namespace JetBrains.ProjectModel.DataContext
{
  public static class ProjectModelDataContextEx
  {
    public static Func<Lifetime, DataContexts, IDataContext> ToDataContext(this IProjectModelElement element) =>
      (lifetime, dataContexts) => dataContexts.CreateWithDataRules(lifetime, new IDataRule[0]);
  }
}
