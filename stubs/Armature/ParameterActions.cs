// Stand-in for Armature (Armature.Core.BuildActions.Parameter): the actions that find the value of a
// constructor parameter.
using System.Linq;
using System.Reflection;

namespace Armature.Core.BuildActions.Parameter
{
  /// <summary>A parameter marked with <see cref="Armature.InjectAttribute"/> is built as its type with the
  /// attribute's id as token.</summary>
  public class CreateParameterValueForInjectPointBuildAction : IBuildAction
  {
    public static readonly CreateParameterValueForInjectPointBuildAction Instance = new CreateParameterValueForInjectPointBuildAction();

    public void Process(IBuildSession session)
    {
      var parameter = (ParameterInfo) session.Unit.Id;
      var attribute = parameter.GetCustomAttributes(typeof(InjectAttribute), false).Cast<InjectAttribute>().FirstOrDefault();
      if (attribute == null)
        return;

      var result = session.BuildUnit(new UnitInfo(parameter.ParameterType, attribute.InjectionPointId));
      if (result.HasValue)
        session.BuildResult = result;
    }

    public void PostProcess(IBuildSession session)
    {
    }
  }

  /// <summary>The parameter is built as a unit of its type.</summary>
  public class CreateParameterValueBuildAction : IBuildAction
  {
    public static readonly CreateParameterValueBuildAction Instance = new CreateParameterValueBuildAction();

    public void Process(IBuildSession session)
    {
      var parameter = (ParameterInfo) session.Unit.Id;
      var result = session.BuildUnit(new UnitInfo(parameter.ParameterType, null));
      if (result.HasValue)
        session.BuildResult = result;
    }

    public void PostProcess(IBuildSession session)
    {
    }
  }

  /// <summary>A parameter with a default value that could not be built takes the default.</summary>
  public class GetDefaultParameterValueBuildAction : IBuildAction
  {
    public static readonly GetDefaultParameterValueBuildAction Instance = new GetDefaultParameterValueBuildAction();

    public void Process(IBuildSession session)
    {
      var parameter = (ParameterInfo) session.Unit.Id;
      if (parameter.HasDefaultValue)
        session.BuildResult = new BuildResult(parameter.DefaultValue);
    }

    public void PostProcess(IBuildSession session)
    {
    }
  }
}
