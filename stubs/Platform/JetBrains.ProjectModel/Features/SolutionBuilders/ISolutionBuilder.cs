// Stand-in for the IDE platform's solution builder (JetBrains.ProjectModel.Features.SolutionBuilders: ISolutionBuilder,
// SolutionBuilderRequest): the build running now and its outcome. Plain: the host starts a build and reports how it
// ended.
using System;
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.ProjectModel.Features.SolutionBuilders
{
  public interface ISolutionBuilder
  {
    IProperty<SolutionBuilderRequest> RunningRequest { get; }
  }
}
