/*
 * Registers as Autofac components every type in the given assemblies that the subclass's
 * ShouldRegisterType accepts. Closed types go in through assembly scanning, and open generic
 * definitions go in one by one afterwards. Both passes give one instance per lifetime scope,
 * property injection through MarkedPropertiesSelector, and an Initialize call on activation for
 * IInitializable instances.
 */
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Autofac.Features.Scanning;
using Autofac.Util;
using JetBrains.Annotations;

namespace Mono.Debugging.Autofac
{
  public abstract class ComponentsModuleBase : global::Autofac.Module
  {
    protected Assembly[] Assemblies { get; }

    protected ComponentsModuleBase(Assembly[] assemblies)
    {
      Assemblies = assemblies;
    }

    protected override void Load(ContainerBuilder builder)
    {
      builder.RegisterAssemblyTypes(Assemblies).Where(ShouldRegisterType).AsSelf().AsImplementedInterfaces().AsBaseTypes().InstancePerLifetimeScope().PropertiesAutowired(MarkedPropertiesSelector.Instance, true).OnActivated(args =>
      {
        if (args.Instance is IInitializable initializable)
          initializable.Initialize();
      });

      // Assembly scanning leaves out open generic definitions, so they get their own
      // RegisterGeneric pass; these registrations expose self and interfaces but not base types.
      Type[] generics =
        Assemblies
         .SelectMany(a => a.GetLoadableTypes())
         .Where(t => t.GetTypeInfo().IsClass && !t.GetTypeInfo().IsAbstract && t.IsGenericTypeDefinition).ToArray();

      foreach (var type in generics)
      {
        if(ShouldRegisterType(type))
          builder.RegisterGeneric(type).AsSelf().AsImplementedInterfaces().InstancePerLifetimeScope().PropertiesAutowired(MarkedPropertiesSelector.Instance, true).OnActivated(args =>
          {
            if (args.Instance is IInitializable initializable)
              initializable.Initialize();
          });
      }
    }

    protected abstract bool ShouldRegisterType(Type type);
  }
}
