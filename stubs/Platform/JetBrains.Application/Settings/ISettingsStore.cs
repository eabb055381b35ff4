// Stand-in for the IDE platform's settings store (JetBrains.Application.Settings.ISettingsStore): settings read and
// written through a binding to a context.
using JetBrains.Lifetimes;

namespace JetBrains.Application.Settings
{
  public interface ISettingsStore
  {
    IContextBoundSettingsStore BindToContextTransient(ContextRange context, BindToContextFlags flags = BindToContextFlags.Normal);

    IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange context, BindToContextFlags flags = BindToContextFlags.Normal);
  }
}
