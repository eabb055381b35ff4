// Stand-in for the IDE platform's component model (JetBrains.Application.Components.IHideImplementation<T>): marks a
// component that takes the place of another. Plain marker.
namespace JetBrains.Application.Components
{
  public interface IHideImplementation<THidden>
  {
  }
}
