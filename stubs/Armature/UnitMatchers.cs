// Stand-in for Armature (Armature.Core.IUnitMatcher, Armature.Core.UnitMatchers, .Parameters): tests
// whether a unit is the one a build plan is for.
using System;
using System.Reflection;

namespace Armature.Core
{
  public interface IUnitMatcher
  {
    bool Matches(UnitInfo unit);
  }
}

namespace Armature.Core.UnitMatchers
{
  /// <summary>Matches the unit of the given type with the given token.</summary>
  public class UnitIsTypeMatcher : IUnitMatcher
  {
    private readonly Type myType;
    private readonly object myToken;

    public UnitIsTypeMatcher(Type type, object token)
    {
      myType = type ?? throw new ArgumentNullException(nameof(type));
      myToken = token;
    }

    public bool Matches(UnitInfo unit) => myType == unit.Id as Type && Equals(myToken, unit.Token);

    public override string ToString() => $"Type {myType.Name}" + (myToken == null ? "" : $", {myToken}");
  }

  /// <summary>Matches the request for the constructor of any type.</summary>
  public class ConstructorMatcher : IUnitMatcher
  {
    public static readonly ConstructorMatcher Instance = new ConstructorMatcher();

    public bool Matches(UnitInfo unit) => unit.Id is Type && Equals(unit.Token, SpecialToken.Constructor);

    public override string ToString() => "Constructor";
  }
}

namespace Armature.Core.UnitMatchers.Parameters
{
  /// <summary>Matches the request for the value of any constructor parameter.</summary>
  public class ParameterValueMatcher : IUnitMatcher
  {
    public static readonly ParameterValueMatcher Instance = new ParameterValueMatcher();

    public bool Matches(UnitInfo unit) => unit.Id is ParameterInfo && Equals(unit.Token, SpecialToken.InjectValue);

    public override string ToString() => "Parameter value";
  }
}
