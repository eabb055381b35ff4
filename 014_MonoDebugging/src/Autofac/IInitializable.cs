/*
 * A component implementing this has Initialize called once Autofac has activated it.
 */
namespace Mono.Debugging.Autofac
{
  public interface IInitializable
  {
    void Initialize();
  }
}
