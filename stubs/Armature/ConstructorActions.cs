// Stand-in for Armature (Armature.Core.BuildActions.Constructor, InjectAttribute): creating an object by
// reflection, and the actions that pick the constructor it is created with.
using System;
using System.Linq;
using System.Reflection;
using Armature.Core;

namespace Armature
{
  /// <summary>Marks the constructor to inject through, or a parameter to build with the given token.</summary>
  [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Parameter)]
  public sealed class InjectAttribute : Attribute
  {
    public InjectAttribute(object injectionPointId = null)
    {
      InjectionPointId = injectionPointId;
    }

    public object InjectionPointId { get; }
  }
}

namespace Armature.Core.BuildActions.Constructor
{
  /// <summary>Creates an object of the given type (or of the unit's type): the constructor and each of its
  /// arguments are units built in the same session.</summary>
  public class CreateByReflectionBuildAction : IBuildAction
  {
    private readonly Type myType;

    public CreateByReflectionBuildAction(Type type = null)
    {
      myType = type;
    }

    public void Process(IBuildSession session)
    {
      var type = myType ?? session.Unit.GetUnitType();
      if (type.IsAbstract || type.IsInterface)
        return;

      var constructorResult = session.BuildUnit(new UnitInfo(type, SpecialToken.Constructor));
      if (!constructorResult.HasValue)
        throw new ArmatureException($"No constructor found for {type}");

      var constructor = (ConstructorInfo) constructorResult.Value;
      var arguments = constructor.GetParameters().Select(parameter =>
      {
        var argument = session.BuildUnit(new UnitInfo(parameter, SpecialToken.InjectValue));
        if (!argument.HasValue)
          throw new ArmatureException($"Can't build argument '{parameter.Name}' of type {parameter.ParameterType} for {type}");
        return argument.Value;
      }).ToArray();

      try
      {
        session.BuildResult = new BuildResult(constructor.Invoke(arguments));
      }
      catch (TargetInvocationException e) when (e.InnerException != null)
      {
        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
      }
    }

    public void PostProcess(IBuildSession session)
    {
    }
  }

  /// <summary>Picks the public constructor marked with <see cref="InjectAttribute"/> of the given id.</summary>
  public class GetInjectPointConstructorBuildAction : IBuildAction
  {
    private readonly object myInjectionPointId;

    public GetInjectPointConstructorBuildAction(object injectionPointId)
    {
      myInjectionPointId = injectionPointId;
    }

    public void Process(IBuildSession session)
    {
      var type = (Type) session.Unit.Id;
      var constructors = type.GetConstructors()
        .Where(c => c.GetCustomAttributes(typeof(InjectAttribute), false).Cast<InjectAttribute>()
          .Any(a => Equals(a.InjectionPointId, myInjectionPointId)))
        .ToArray();
      if (constructors.Length > 1)
        throw new ArmatureException($"More than one constructor of {type} is marked as inject point {myInjectionPointId}");
      if (constructors.Length == 1)
        session.BuildResult = new BuildResult(constructors[0]);
    }

    public void PostProcess(IBuildSession session)
    {
    }
  }

  /// <summary>Picks the public constructor with the most parameters; two such constructors are an error.</summary>
  public class GetLongestConstructorBuildAction : IBuildAction
  {
    public static readonly GetLongestConstructorBuildAction Instance = new GetLongestConstructorBuildAction();

    public void Process(IBuildSession session)
    {
      var type = (Type) session.Unit.Id;
      var constructors = type.GetConstructors();
      if (constructors.Length == 0)
        return;

      var maxLength = constructors.Max(c => c.GetParameters().Length);
      var longest = constructors.Where(c => c.GetParameters().Length == maxLength).ToArray();
      if (longest.Length > 1)
        throw new ArmatureException($"{type} has more than one constructor with {maxLength} parameters");
      session.BuildResult = new BuildResult(longest[0]);
    }

    public void PostProcess(IBuildSession session)
    {
    }
  }
}
