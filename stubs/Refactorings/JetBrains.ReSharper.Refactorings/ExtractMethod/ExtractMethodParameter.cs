// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.ExtractMethod.ExtractMethodParameter): a
// parameter of an extracted method: its name, whether it is passed, its type and what it stands for. Plain: it keeps
// what it is given.
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Refactorings.ExtractMethod
{
  public class ExtractMethodParameter
  {
    public ExtractMethodParameter(IDeclaredElement kind, string typePresented)
    {
      Kind = kind;
      TypePresented = typePresented;
    }

    public IDeclaredElement Kind { get; }
    public string TypePresented { get; }

    public string Name { get; set; }
    public bool Pass { get; set; } = true;
  }
}
