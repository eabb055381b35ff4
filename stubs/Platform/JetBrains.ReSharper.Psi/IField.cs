// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IField).
namespace JetBrains.ReSharper.Psi
{
  public interface IField : ITypeMember
  {
    bool IsStatic { get; }

    /// <summary>False for enum members and constants.</summary>
    bool IsField { get; }

    IType Type { get; }
  }
}
