// Stand-in for the IDE platform's component model (JetBrains.Application.Components: TryGetComponent on any
// container): the component of the type, or null.
namespace JetBrains.Application.Components
{
  public static class ComponentContainerEx
  {
    public static T TryGetComponent<T>(this IComponentContainer container) where T : class =>
      container is ComponentContainer plain ? plain.TryGetComponent<T>() : Get<T>(container);

    private static T Get<T>(IComponentContainer container) where T : class
    {
      try
      {
        return container.GetComponent<T>();
      }
      catch (System.InvalidOperationException)
      {
        return null;
      }
    }
  }
}
