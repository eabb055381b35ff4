/*
 * Components module that registers the concrete classes from the given assemblies that carry
 * DebuggerGlobalComponentAttribute. A subclass of a marked class counts too, since the attribute
 * is inherited.
 */
using System;
using System.Reflection;

namespace Mono.Debugging.Autofac
{
  public class GlobalComponentsModule : ComponentsModuleBase
  {
    public GlobalComponentsModule(params Assembly[] assemblies) : base(assemblies)
    {
    }

    protected override bool ShouldRegisterType(Type type)
    {
      return type.IsClass &&
             !type.IsAbstract &&
             type.GetCustomAttribute<DebuggerGlobalComponentAttribute>() != null;
    }
  }
}
