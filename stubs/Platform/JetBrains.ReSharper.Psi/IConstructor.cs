// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IConstructor).
namespace JetBrains.ReSharper.Psi
{
  public interface IConstructor : IFunction
  {
    bool IsStatic { get; }

    /// <summary>Whether it calls another constructor of its type first (": this(...)").</summary>
    bool HasThisInitializer();
  }
}
