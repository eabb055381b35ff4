// Stand-in for Roslyn internals (Microsoft.CodeAnalysis.CSharp.Symbols): the compiler's own symbols, here thin
// wrappers over the public symbol interfaces.
using Microsoft.CodeAnalysis;

namespace Microsoft.CodeAnalysis.CSharp.Symbols
{
  public class TypeSymbol
  {
    public TypeSymbol(ITypeSymbol symbol)
    {
      Symbol = symbol;
    }

    public ITypeSymbol Symbol { get; }
    public override string ToString() => Symbol?.ToDisplayString();
  }

  public class LocalSymbol
  {
    public LocalSymbol(string name, ITypeSymbol type)
    {
      Name = name;
      Type = type;
    }

    public string Name { get; }
    public ITypeSymbol Type { get; }
  }
}

namespace Microsoft.CodeAnalysis.CSharp.Symbols.Metadata.PE
{
  /// <summary>A method read from metadata.</summary>
  public class PEMethodSymbol
  {
    public PEMethodSymbol(IMethodSymbol symbol)
    {
      Symbol = symbol;
    }

    public IMethodSymbol Symbol { get; }
    public INamedTypeSymbol ContainingType => Symbol.ContainingType;
    public string Name => Symbol.Name;
    public override string ToString() => Symbol.ToDisplayString();
  }
}
