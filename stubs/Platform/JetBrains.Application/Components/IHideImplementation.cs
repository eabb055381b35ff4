// Stand-in for the IDE platform's component model (JetBrains.Application.Components.IHideImplementation): marks a
// component that takes the place of another in the container. Plain marker.
namespace JetBrains.Application.Components
{
  public interface IHideImplementation<T>
  {
  }
}
