/*
 * Manager contract: one Initialize step, plus disposal to undo it.
 */
using System;

namespace Mono.Debugging.BindingRedirects
{
  public interface IBindingRedirectManager : IDisposable
  {
    void Initialize();
  }
}
