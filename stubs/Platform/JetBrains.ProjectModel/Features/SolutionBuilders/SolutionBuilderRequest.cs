// Stand-in for the IDE platform's solution builder (JetBrains.ProjectModel.Features.SolutionBuilders: ISolutionBuilder,
// SolutionBuilderRequest): the build running now and its outcome. Plain: the host starts a build and reports how it
// ended.
using System;
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.ProjectModel.Features.SolutionBuilders
{
  public class SolutionBuilderRequest
  {
    private readonly List<KeyValuePair<Lifetime, Action<SolutionBuilderRequest>>> myContinuations = new List<KeyValuePair<Lifetime, Action<SolutionBuilderRequest>>>();

    public SolutionBuilderRequest(Lifetime lifetime, bool buildWholeSolution)
    {
      BuildWholeSolution = buildWholeSolution;
      HasErrors = new Property<bool>(lifetime, "SolutionBuilderRequest.HasErrors", false);
      HasCancelled = new Property<bool>(lifetime, "SolutionBuilderRequest.HasCancelled", false);
      Skipped = new Property<bool>(lifetime, "SolutionBuilderRequest.Skipped", false);
    }

    public bool BuildWholeSolution { get; }
    public IProperty<bool> HasErrors { get; }
    public IProperty<bool> HasCancelled { get; }
    public IProperty<bool> Skipped { get; }

    /// <summary>Calls the action when the build has ended, if the lifetime lives then.</summary>
    public void ContinueWith(Lifetime lifetime, Action<SolutionBuilderRequest> action)
    {
      lock (myContinuations) myContinuations.Add(new KeyValuePair<Lifetime, Action<SolutionBuilderRequest>>(lifetime, action));
    }

    internal void Finish()
    {
      KeyValuePair<Lifetime, Action<SolutionBuilderRequest>>[] continuations;
      lock (myContinuations) continuations = myContinuations.ToArray();
      foreach (var continuation in continuations)
        if (continuation.Key.IsAlive)
          continuation.Value(this);
    }
  }
}
