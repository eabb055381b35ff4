/*
 * Builds signature objects from the code model's functions and types, each part wrapped in a
 * getter that computes it on every Get. Nothing is read from the function until a part is asked
 * for, and each read sees the function's state at that time.
 */
using System.Linq;
using JetBrains.Common.SignatureDefinitions;
using JetBrains.ReSharper.Psi;

namespace JetBrains.Common.Util.Navigation
{
  /// <summary>
  /// Signatures of the code model's functions and types.
  /// </summary>
  public static class PsiSignaturesFactory
  {
    /// <summary>
    /// A function without type parameters gets an empty array; one that is not a type member, or
    /// has no containing type, gets null type info.
    /// </summary>
    public static MethodSignature CreateMethodSignature(this IParametersOwner function) =>
      new MethodSignature(
        new Getter<FunctionSignature>(() => new FunctionSignature(
          new Getter<TypeSignature>(() => CreateTypeSignature(function.ReturnType)),
          new Getter<ParameterSignature[]>(() => function.Parameters
            .Select(parameter => new ParameterSignature(new Getter<TypeSignature>(() => CreateTypeSignature(parameter.Type)), GetKind(parameter.Kind)))
            .ToArray()))),
        new Getter<string[]>(() => (function as ITypeParametersOwner)?.TypeParameters.ToArray() ?? new string[0]),
        new Getter<TypeInfoSignature>(() => (function as ITypeMember)?.GetContainingType()?.CreateTypeInfoSignature()));

    /// <summary>
    /// Types are identified by their presentable name, type elements by their full CLR name.
    /// </summary>
    public static TypeSignature CreateTypeSignature(this IType type) => new TypeSignature(type.GetPresentableName());

    public static TypeInfoSignature CreateTypeInfoSignature(this ITypeElement typeElement) =>
      new TypeInfoSignature(typeElement.GetClrName().FullName);

    /// <summary>
    /// Ref, out and in map across; every other kind becomes Value.
    /// </summary>
    private static SignatureDefinitions.ParameterKind GetKind(ReSharper.Psi.ParameterKind kind)
    {
      switch (kind)
      {
        case ReSharper.Psi.ParameterKind.REFERENCE: return SignatureDefinitions.ParameterKind.Ref;
        case ReSharper.Psi.ParameterKind.OUTPUT: return SignatureDefinitions.ParameterKind.Out;
        case ReSharper.Psi.ParameterKind.INPUT: return SignatureDefinitions.ParameterKind.In;
        default: return SignatureDefinitions.ParameterKind.Value;
      }
    }

    private class Getter<T> : IGetter<T>
    {
      private readonly System.Func<T> myGetter;

      public Getter(System.Func<T> getter)
      {
        myGetter = getter;
      }

      /// <summary>
      /// No caching: each Get calls the delegate again.
      /// </summary>
      public T Get() => myGetter();
    }
  }
}
