namespace JetBrains.Common.SignatureDefinitions
{
  public class FunctionSignature
  {
    public FunctionSignature(IGetter<TypeSignature> returnType, IGetter<ParameterSignature[]> parameters)
    {
      ReturnType = returnType;
      Parameters = parameters;
    }

    public IGetter<TypeSignature> ReturnType { get; }
    public IGetter<ParameterSignature[]> Parameters { get; }
  }

  /// <summary>
  /// A method's signature: return and parameter types, the names of its type parameters and its declaring type.
  /// </summary>
  public class MethodSignature
  {
    public MethodSignature(IGetter<FunctionSignature> function, IGetter<string[]> typeParameters, IGetter<TypeInfoSignature> declaringType)
    {
      Function = function;
      TypeParameters = typeParameters;
      DeclaringType = declaringType;
    }

    public IGetter<FunctionSignature> Function { get; }
    public IGetter<string[]> TypeParameters { get; }
    public IGetter<TypeInfoSignature> DeclaringType { get; }
  }
}
