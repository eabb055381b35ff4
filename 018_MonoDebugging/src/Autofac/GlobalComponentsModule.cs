/*
 * Registers every concrete class from the given assemblies that carries
 * DebuggerGlobalComponentAttribute, under the shared rules of ComponentsModuleBase.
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
      return type.IsClass && !type.IsAbstract && type.GetCustomAttribute<DebuggerGlobalComponentAttribute>() != null;
    }
  }
}
