using System.Collections.Generic;

namespace JetBrains.Common.Util.Metadata.Navigation
{
  /// <summary>
  /// Where a method of a call tree is in code: its type's CLR name, its name and its parameter types as the
  /// runtime names them.
  /// </summary>
  public class MethodNavigationInfo
  {
    public MethodNavigationInfo(string typeClrName, string methodName, IReadOnlyList<string> parameterTypes)
    {
      TypeClrName = typeClrName;
      MethodName = methodName;
      ParameterTypes = parameterTypes;
    }

    public string TypeClrName { get; }
    public string MethodName { get; }
    public IReadOnlyList<string> ParameterTypes { get; }

    public override string ToString() => $"{TypeClrName}.{MethodName}({string.Join(", ", ParameterTypes)})";
  }
}
