/*
 * Lets components depend on a Lifetime: each resolution defines a fresh lifetime that is
 * terminated when its scope releases it, and the adapter hands out that definition's Lifetime.
 */
using Autofac;
using JetBrains.Lifetimes;

namespace Mono.Debugging.Autofac
{
  public class JetLifetimeModule : Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      builder.Register(context => Lifetime.Define()).InstancePerDependency().OnRelease(definition => {definition.Terminate();});
      builder.RegisterAdapter<LifetimeDefinition, Lifetime>(definition => definition.Lifetime);
    }
  }
}
