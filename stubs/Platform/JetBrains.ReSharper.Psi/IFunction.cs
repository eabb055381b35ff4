// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IFunction): a member with a body: method, constructor, accessor.
namespace JetBrains.ReSharper.Psi
{
  public interface IFunction : ITypeMember, IParametersOwner
  {
  }
}
