// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.PredefinedType): the types the language names with
// keywords, and the names of well-known types.
using System.Collections.Generic;
using JetBrains.Metadata.Reader.API;

namespace JetBrains.ReSharper.Psi
{
  public class PredefinedType
  {
    public static readonly IType VoidType = new PsiType("System.Void");

    public static readonly IClrTypeName STRING_FQN = new ClrTypeName("System.String");
    public static readonly IClrTypeName COMPILER_GENERATED_ATTRIBUTE_CLASS = new ClrTypeName("System.Runtime.CompilerServices.CompilerGeneratedAttribute");

    private static readonly HashSet<string> ourPredefined = new HashSet<string>
    {
      "System.Object", "System.String", "System.Boolean", "System.Char", "System.Byte", "System.SByte", "System.Int16",
      "System.UInt16", "System.Int32", "System.UInt32", "System.Int64", "System.UInt64", "System.Single", "System.Double",
      "System.Decimal", "System.Void", "System.IntPtr", "System.UIntPtr"
    };

    public IType Void => VoidType;

    /// <summary>Whether the name is one of the language's built-in types.</summary>
    public static bool IsPredefinedType(IClrTypeName clrName) => clrName != null && ourPredefined.Contains(clrName.FullName);
  }
}
