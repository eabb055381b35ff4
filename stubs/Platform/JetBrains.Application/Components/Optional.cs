// Stand-in for the IDE platform's optional component (JetBrains.Application.Components.Optional): a component that
// may be absent. Plain: only named as a type; the component container that fills it is not rebuilt.
namespace JetBrains.Application.Components
{
  public struct Optional<T> where T : class
  {
  }
}
