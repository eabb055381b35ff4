// Stand-in for Armature (the Treat/As rules and Build): registering how a type is built, and building it.
using System;
using Armature.Core;
using Armature.Core.BuildActions;
using Armature.Core.BuildActions.Constructor;
using Armature.Core.UnitMatchers;
using Armature.Core.UnitSequenceMatcher;

namespace Armature
{
  public static class BuilderExtension
  {
    /// <summary>Starts a plan for units of type <typeparamref name="T"/> with the given token.</summary>
    public static TreatingTuner<T> Treat<T>(this BuildPlansCollection buildPlans, object token = null)
    {
      var plan = new LastUnitSequenceMatcher(new UnitIsTypeMatcher(typeof(T), token));
      buildPlans.Add(plan);
      return new TreatingTuner<T>(plan);
    }

    /// <summary>Builds <typeparamref name="T"/>, or throws when no builder can.</summary>
    public static T Build<T>(this Builder builder, object token = null)
    {
      var result = builder.BuildUnit(new UnitInfo(typeof(T), token));
      if (!result.HasValue)
        throw new ArmatureException($"Can't build unit {new UnitInfo(typeof(T), token)}");
      return (T) result.Value;
    }
  }

  public class Tuner
  {
    protected readonly LastUnitSequenceMatcher Plan;

    internal Tuner(LastUnitSequenceMatcher plan)
    {
      Plan = plan;
    }

    /// <summary>The first object built for the plan is kept and returned to every later build.</summary>
    public void AsSingleton() => Plan.AddBuildAction(BuildStage.Cache, new SingletonBuildAction());
  }

  public class TreatingTuner<T> : Tuner
  {
    internal TreatingTuner(LastUnitSequenceMatcher plan) : base(plan)
    {
    }

    /// <summary>Builds the unit of <typeparamref name="TRedirect"/> in its place.</summary>
    public Tuner As<TRedirect>(object token = null)
    {
      Plan.AddBuildAction(BuildStage.Create, new RedirectTypeBuildAction(typeof(TRedirect), token));
      return this;
    }

    /// <summary>Creates a <typeparamref name="TImpl"/> through its constructor.</summary>
    public Tuner AsCreated<TImpl>() where TImpl : T
    {
      Plan.AddBuildAction(BuildStage.Create, new CreateByReflectionBuildAction(typeof(TImpl)));
      return this;
    }

    /// <summary>Creates a <typeparamref name="T"/> through its constructor.</summary>
    public Tuner AsIs()
    {
      Plan.AddBuildAction(BuildStage.Create, new CreateByReflectionBuildAction(typeof(T)));
      return this;
    }

    public void AsInstance(T instance) => Plan.AddBuildAction(BuildStage.Cache, new InstanceBuildAction(instance));

    /// <summary>Creates the unit by the factory from a unit of <typeparamref name="TArgument"/>, built first.</summary>
    public Tuner AsCreatedWith<TArgument>(Func<TArgument, T> factory)
    {
      Plan.AddBuildAction(BuildStage.Create, new CreateWithFactoryBuildAction(typeof(TArgument), argument => factory((TArgument) argument)));
      return this;
    }
  }
}
