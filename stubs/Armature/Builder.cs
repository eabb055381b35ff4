// Stand-in for Armature (Armature.Core.BuildPlansCollection, Armature.Builder): a builder runs the actions
// of the plans that match a unit, stage by stage, and asks its parent builders for units it has no plan for.
using System;
using System.Collections.Generic;
using System.Linq;
using Armature.Core;

namespace Armature.Core
{
  public class BuildPlansCollection
  {
    private readonly List<IUnitSequenceMatcher> myPlans = new List<IUnitSequenceMatcher>();

    public void Add(IUnitSequenceMatcher plan)
    {
      lock (myPlans) myPlans.Add(plan);
    }

    internal void CollectActions(IReadOnlyList<UnitInfo> sequence, MatchedActions actions)
    {
      IUnitSequenceMatcher[] plans;
      lock (myPlans) plans = myPlans.ToArray();
      foreach (var plan in plans)
        plan.CollectActions(sequence, actions);
    }
  }
}

namespace Armature
{
  public class Builder : BuildPlansCollection
  {
    /// <summary>The tag of default plans, which plans registered through Treat override.</summary>
    public static readonly object DefaultTag = new object();

    /// <summary>One lock for all builders: a singleton is created once even when two threads ask for it.</summary>
    private static readonly object ourBuildLock = new object();

    private readonly object[] myStages;
    private readonly Builder[] myParentBuilders;

    public Builder(IEnumerable<object> stages, params Builder[] parentBuilders)
    {
      myStages = stages.ToArray();
      myParentBuilders = parentBuilders ?? new Builder[0];
    }

    /// <summary>Builds the unit; a result without a value means neither this builder nor a parent could.</summary>
    public BuildResult BuildUnit(UnitInfo unit, BuildPlansCollection extraBuildPlans = null)
    {
      lock (ourBuildLock)
        return BuildUnit(unit, extraBuildPlans, new List<UnitInfo>());
    }

    private BuildResult BuildUnit(UnitInfo unit, BuildPlansCollection extraBuildPlans, List<UnitInfo> sequence)
    {
      if (sequence.Contains(unit))
        throw new ArmatureException("Cyclic dependency: " + string.Join(" -> ", sequence.Concat(new[] {unit})));

      sequence.Add(unit);
      BuildResult result;
      try
      {
        result = BuildUnitHere(unit, extraBuildPlans, sequence);
      }
      finally
      {
        sequence.RemoveAt(sequence.Count - 1);
      }

      foreach (var parent in myParentBuilders)
      {
        if (result.HasValue)
          break;
        result = parent.BuildUnit(unit, extraBuildPlans, sequence);
      }

      return result;
    }

    private BuildResult BuildUnitHere(UnitInfo unit, BuildPlansCollection extraBuildPlans, List<UnitInfo> sequence)
    {
      var actions = new MatchedActions();
      CollectActions(sequence, actions);
      extraBuildPlans?.CollectActions(sequence, actions);
      if (actions.IsEmpty)
        return default(BuildResult);

      var session = new BuildSession(this, extraBuildPlans, sequence);
      var performed = new List<IBuildAction>();
      foreach (var stage in myStages)
      {
        var action = actions.Get(stage);
        if (action == null)
          continue;
        performed.Add(action);
        action.Process(session);
        if (session.BuildResult.HasValue)
          break;
      }

      for (var i = performed.Count - 1; i >= 0; i--)
        performed[i].PostProcess(session);
      return session.BuildResult;
    }

    private sealed class BuildSession : IBuildSession
    {
      private readonly Builder myBuilder;
      private readonly BuildPlansCollection myExtraBuildPlans;
      private readonly List<UnitInfo> mySequence;

      public BuildSession(Builder builder, BuildPlansCollection extraBuildPlans, List<UnitInfo> sequence)
      {
        myBuilder = builder;
        myExtraBuildPlans = extraBuildPlans;
        mySequence = sequence;
        Unit = sequence[sequence.Count - 1];
      }

      public IReadOnlyList<UnitInfo> BuildSequence => mySequence;
      public UnitInfo Unit { get; }
      public BuildResult BuildResult { get; set; }

      public BuildResult BuildUnit(UnitInfo unit) => myBuilder.BuildUnit(unit, myExtraBuildPlans, mySequence);
    }
  }
}
