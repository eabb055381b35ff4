/*
 * Gives the Lifetime that bounds ETW streaming, so subscriptions can bind to it.
 */
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Interfaces
{
  public interface IEtwStreamingLifetime
  {
    Lifetime Lifetime { get; }
  }
}
