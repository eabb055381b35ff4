// Stand-in for the IDE platform's solution builder (JetBrains.ProjectModel.Features.SolutionBuilders: ISolutionBuilder,
// SolutionBuilderRequest): the build running now and its outcome. Plain: the host starts a build and reports how it
// ended.
using System;
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.ProjectModel.Features.SolutionBuilders
{
  public class SolutionBuilder : ISolutionBuilder
  {
    private readonly Lifetime myLifetime;

    public SolutionBuilder(Lifetime lifetime)
    {
      myLifetime = lifetime;
      RunningRequest = new Property<SolutionBuilderRequest>(lifetime, "SolutionBuilder.RunningRequest", null);
    }

    public IProperty<SolutionBuilderRequest> RunningRequest { get; }

    public SolutionBuilderRequest StartBuild(bool buildWholeSolution)
    {
      var request = new SolutionBuilderRequest(myLifetime, buildWholeSolution);
      RunningRequest.Value = request;
      return request;
    }

    /// <summary>Ends the running build with the outcome given.</summary>
    public void FinishBuild(bool hasErrors, bool cancelled = false, bool skipped = false)
    {
      var request = RunningRequest.Value;
      request.HasErrors.Value = hasErrors;
      request.HasCancelled.Value = cancelled;
      request.Skipped.Value = skipped;
      request.Finish();
      RunningRequest.Value = null;
    }
  }
}
