namespace JetBrains.Common.SignatureDefinitions
{
  /// <summary>
  /// A type as a signature names it: its full name, with type arguments in angle brackets.
  /// </summary>
  public class TypeSignature
  {
    public TypeSignature(string fullName)
    {
      FullName = fullName;
    }

    public string FullName { get; }
  }

  public enum ParameterKind
  {
    Value,
    Ref,
    Out,
    In
  }

  public class ParameterSignature
  {
    public ParameterSignature(IGetter<TypeSignature> type, ParameterKind kind)
    {
      Type = type;
      Kind = kind;
    }

    public IGetter<TypeSignature> Type { get; }
    public ParameterKind Kind { get; }
  }

  /// <summary>
  /// The type a member is declared in.
  /// </summary>
  public class TypeInfoSignature
  {
    public TypeInfoSignature(string fullName)
    {
      FullName = fullName;
    }

    public string FullName { get; }
  }
}
