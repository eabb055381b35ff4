namespace System.Runtime.CompilerServices
{
  /// <summary>
  /// Lets the assembly that carries it reach the non-public members of the named assembly, on runtimes that honour it;
  /// the expression compiler declares the same attribute in the code it compiles.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  internal sealed class IgnoresAccessChecksToAttribute : Attribute
  {
    public IgnoresAccessChecksToAttribute(string assemblyName)
    {
      AssemblyName = assemblyName;
    }

    public string AssemblyName { get; }
  }
}
