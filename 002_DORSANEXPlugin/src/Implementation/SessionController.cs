/*
 * An empty class with a parameterless constructor and no state.
 */
namespace DORSANEX.Plugin.Implementation
{
  public class SessionController
  {
    public SessionController()
    {
    }
  }
}
