/*
 * Declares one parameterless Initialize call for components that implement it.
 */
namespace Mono.Debugging.Autofac
{
  public interface IInitializable
  {
    void Initialize();
  }
}
