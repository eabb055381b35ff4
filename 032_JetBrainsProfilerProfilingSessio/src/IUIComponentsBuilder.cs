/*
 * Declares a single method that returns a built UIComponents instance.
 */
namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public interface IUIComponentsBuilder
  {
    UIComponents Build();
  }
}
