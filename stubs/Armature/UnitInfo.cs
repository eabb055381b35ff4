// Stand-in for Armature (Armature.Core.UnitInfo, SpecialToken, BuildResult): the unit being built, an id
// (a type, a constructor request, a parameter) with an optional token, and the result of building it.
using System;
using System.Reflection;

namespace Armature.Core
{
  public sealed class UnitInfo : IEquatable<UnitInfo>
  {
    public UnitInfo(object id, object token)
    {
      Id = id;
      Token = token;
    }

    public object Id { get; }
    public object Token { get; }

    /// <summary>The type the unit stands for: the id itself, or the type of a parameter.</summary>
    public Type GetUnitType()
    {
      switch (Id)
      {
        case Type type: return type;
        case ParameterInfo parameter: return parameter.ParameterType;
        default: throw new ArmatureException($"Unit {this} is not a type");
      }
    }

    public bool Equals(UnitInfo other) => other != null && Equals(Id, other.Id) && Equals(Token, other.Token);
    public override bool Equals(object obj) => Equals(obj as UnitInfo);
    public override int GetHashCode() => ((Id?.GetHashCode() ?? 0) * 397) ^ (Token?.GetHashCode() ?? 0);
    public override string ToString() => Token == null ? $"[{Id}]" : $"[{Id}, {Token}]";
  }

  /// <summary>Tokens of the units a build action asks for while it creates an object.</summary>
  public static class SpecialToken
  {
    public static readonly object Constructor = new Token("Constructor");
    public static readonly object InjectValue = new Token("InjectValue");

    private sealed class Token
    {
      private readonly string myName;
      public Token(string name) => myName = name;
      public override string ToString() => myName;
    }
  }

  public struct BuildResult
  {
    public BuildResult(object value)
    {
      Value = value;
      HasValue = true;
    }

    public bool HasValue { get; }
    public object Value { get; }

    public override string ToString() => HasValue ? "Value: " + Value : "No value";
  }

  public class ArmatureException : Exception
  {
    public ArmatureException(string message, Exception inner = null) : base(message, inner)
    {
    }
  }
}
