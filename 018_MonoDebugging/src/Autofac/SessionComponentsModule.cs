/*
 * Autofac module that registers, from its assemblies, the concrete classes whose session-component
 * attribute names a type matching this session's debugger type.
 */
using System.Reflection;

namespace Mono.Debugging.Autofac
{
  public class SessionComponentsModule : ComponentsModuleBase
  {
    private readonly DebuggerType myDebuggerType;

    public SessionComponentsModule(DebuggerType debuggerType, params Assembly[] assemblies) : base(assemblies)
    {
      myDebuggerType = debuggerType;
    }

    protected override bool ShouldRegisterType(System.Type type)
    {
      if (!type.IsClass || type.IsAbstract) return false;

      var debuggerSessionComponentAttribute = type.GetCustomAttribute<DebuggerSessionComponentAttribute>();
      var attributeDecoratedType = debuggerSessionComponentAttribute?.DebuggerType;
      // Registers a type only when the attribute exists, its type is non-null and myDebuggerType
      // is an instance of it. A base type therefore matches every derived debugger, and a null
      // argument registers nothing.
      return attributeDecoratedType?.IsInstanceOfType(myDebuggerType) == true;
    }
  }
}
