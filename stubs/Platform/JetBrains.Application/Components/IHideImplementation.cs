// Stand-in for the IDE platform's component model (JetBrains.Application.Components.IHideImplementation): a component
// implementing it replaces the named component in the host's container. Plain marker.
namespace JetBrains.Application.Components
{
  public interface IHideImplementation<T>
  {
  }
}
