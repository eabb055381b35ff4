/*
 * Autofac module that registers each type in the given assemblies that the subclass's
 * ShouldRegisterType accepts. Each type is registered as itself, its interfaces and its base
 * classes, with one instance per lifetime scope. Only properties marked with InjectedAttribute are
 * autowired, and an instance implementing IInitializable gets Initialize called when it is
 * activated. Open generic classes need a second pass with RegisterGeneric, because assembly
 * scanning registers only closed types.
 */
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Autofac.Features.Scanning;
using Autofac.Util;

namespace Mono.Debugging.Autofac
{
  public abstract class ComponentsModuleBase : global::Autofac.Module
  {
    protected abstract bool ShouldRegisterType(Type type);

    protected Assembly[] Assemblies { get; }

    protected ComponentsModuleBase(Assembly[] assemblies)
    {
      Assemblies = assemblies;
    }

    protected override void Load(ContainerBuilder builder)
    {
      builder.RegisterAssemblyTypes(Assemblies)
             .Where(ShouldRegisterType)
             .AsSelf()
             .AsImplementedInterfaces()
             .AsBaseTypes()
             .InstancePerLifetimeScope()
             .PropertiesAutowired(MarkedPropertiesSelector.Instance, allowCrossScopeAutowiring: true)
             .OnActivated(args =>
              {
                if (args.Instance is IInitializable initializable)
                  initializable.Initialize();
              });

      // GetLoadableTypes is used so that a type which fails to load does not abort the scan; only
      // concrete open generic class definitions are kept.
      var types = Assemblies.SelectMany(a => a.GetLoadableTypes())
                            .Where(t => t.GetTypeInfo().IsClass && !t.GetTypeInfo().IsAbstract && t.IsGenericTypeDefinition)
                            .ToArray();

      foreach (var type in types)
      {
        if (!ShouldRegisterType(type))
          continue;

        builder.RegisterGeneric(type)
               .AsSelf()
               .AsImplementedInterfaces()
               .InstancePerLifetimeScope()
               .PropertiesAutowired(MarkedPropertiesSelector.Instance, allowCrossScopeAutowiring: true)
               .OnActivated(args =>
                {
                  if (args.Instance is IInitializable initializable)
                    initializable.Initialize();
                });
      }
    }
  }
}
