// Stand-in for Armature (Armature.Core.IBuildAction, IBuildSession, Armature.Core.BuildActions): a build
// action works on a build session in its stage; an ordered container tries its actions until one yields a value.
using System.Collections;
using System.Collections.Generic;

namespace Armature.Core
{
  /// <summary>The state of building one unit: the chain of units being built and the result so far.</summary>
  public interface IBuildSession
  {
    /// <summary>Units being built, outermost first; the last one is the unit of this session.</summary>
    IReadOnlyList<UnitInfo> BuildSequence { get; }

    UnitInfo Unit { get; }

    BuildResult BuildResult { get; set; }

    /// <summary>Builds a dependency of the current unit in the same builder.</summary>
    BuildResult BuildUnit(UnitInfo unit);
  }

  public interface IBuildAction
  {
    void Process(IBuildSession session);

    /// <summary>Called, in reverse order, on every action that ran, once the unit is built.</summary>
    void PostProcess(IBuildSession session);
  }
}

namespace Armature.Core.BuildActions
{
  using Armature.Core;

  public class OrderedBuildActionContainer : IBuildAction, IEnumerable<IBuildAction>
  {
    private readonly List<IBuildAction> myActions = new List<IBuildAction>();

    public void Add(IBuildAction action) => myActions.Add(action);

    public void Process(IBuildSession session)
    {
      foreach (var action in myActions)
      {
        action.Process(session);
        if (session.BuildResult.HasValue)
          return;
      }
    }

    public void PostProcess(IBuildSession session)
    {
    }

    public IEnumerator<IBuildAction> GetEnumerator() => myActions.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>Returns the given instance.</summary>
  public class InstanceBuildAction : IBuildAction
  {
    private readonly object myInstance;

    public InstanceBuildAction(object instance)
    {
      myInstance = instance;
    }

    public void Process(IBuildSession session) => session.BuildResult = new BuildResult(myInstance);

    public void PostProcess(IBuildSession session)
    {
    }
  }

  /// <summary>Keeps the first value built for the unit and returns it to every later build.</summary>
  public class SingletonBuildAction : IBuildAction
  {
    private BuildResult myInstance;

    public void Process(IBuildSession session)
    {
      if (myInstance.HasValue)
        session.BuildResult = myInstance;
    }

    public void PostProcess(IBuildSession session)
    {
      if (!myInstance.HasValue && session.BuildResult.HasValue)
        myInstance = session.BuildResult;
    }
  }

  /// <summary>Builds another unit in place of the current one.</summary>
  public class RedirectTypeBuildAction : IBuildAction
  {
    private readonly System.Type myRedirectTo;
    private readonly object myToken;

    public RedirectTypeBuildAction(System.Type redirectTo, object token)
    {
      myRedirectTo = redirectTo;
      myToken = token;
    }

    public void Process(IBuildSession session)
    {
      var result = session.BuildUnit(new UnitInfo(myRedirectTo, myToken));
      if (result.HasValue)
        session.BuildResult = result;
    }

    public void PostProcess(IBuildSession session)
    {
    }
  }

  /// <summary>Creates the unit by a factory from another unit, built first.</summary>
  public class CreateWithFactoryBuildAction : IBuildAction
  {
    private readonly System.Type myArgumentType;
    private readonly System.Func<object, object> myFactory;

    public CreateWithFactoryBuildAction(System.Type argumentType, System.Func<object, object> factory)
    {
      myArgumentType = argumentType;
      myFactory = factory;
    }

    public void Process(IBuildSession session)
    {
      var argument = session.BuildUnit(new UnitInfo(myArgumentType, null));
      if (argument.HasValue)
        session.BuildResult = new BuildResult(myFactory(argument.Value));
    }

    public void PostProcess(IBuildSession session)
    {
    }
  }
}
