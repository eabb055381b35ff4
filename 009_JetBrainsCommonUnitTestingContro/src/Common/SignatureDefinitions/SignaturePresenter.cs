using System.Linq;

namespace JetBrains.Common.SignatureDefinitions
{
  /// <summary>
  /// How a method signature of a navigation info is written, so that the navigation can read it back.
  /// </summary>
  public sealed class SignaturePresenter
  {
    /// <summary>
    /// Full type names of the parameters, as the runtime writes them: "ReturnType&lt;T&gt;(ref P1, P2)".
    /// </summary>
    public static readonly SignaturePresenter Full = new SignaturePresenter("Full");

    private SignaturePresenter(string name)
    {
      Name = name;
    }

    public string Name { get; }

    /// <summary>
    /// Null for null; the same signature always gives the same text.
    /// </summary>
    public string GetPresentation(MethodSignature signature)
    {
      if (signature == null) return null;
      var function = signature.Function.Get();
      var typeParameters = signature.TypeParameters.Get();
      var parameters = function.Parameters.Get().Select(parameter =>
        (parameter.Kind == ParameterKind.Value ? "" : parameter.Kind.ToString().ToLowerInvariant() + " ") + GetPresentation(parameter.Type.Get()));
      return GetPresentation(function.ReturnType.Get()) +
             (typeParameters.Length == 0 ? "" : "<" + string.Join(",", typeParameters) + ">") +
             "(" + string.Join(", ", parameters) + ")";
    }

    public string GetPresentation(TypeSignature signature) => signature?.FullName;

    public override string ToString() => Name;
  }
}
