/*
 * Gives each resolve a fresh lifetime definition, which is terminated when its owner releases it,
 * and exposes that definition's Lifetime through an adapter.
 */
using Autofac;
using JetBrains.DataFlow;

namespace Mono.Debugging.Autofac
{
  public class JetLifetimeModule : Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      builder.Register(context => Lifetimes.Define())
             .InstancePerDependency()
             .OnRelease(definition => definition.Terminate());

      builder.RegisterAdapter<LifetimeDefinition, Lifetime>(definition => definition.Lifetime);
    }
  }
}
