using DORSANEX.Plugin.DorsanexEtwCollector;
using DORSANEX.Plugin.Interfaces;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation
{
  /// <summary>
  /// Owns the connection to the elevated collector host for the root scope's lifetime; it is made
  /// when first asked for.
  /// </summary>
  public class EtwSessionController : IEtwSessionController
  {
    public EtwSessionController(Lifetime lifetime)
    {
      DorsanexEtwController = new DorsanexEtwController(lifetime);
    }

    public DorsanexEtwController DorsanexEtwController { get; }
  }
}
