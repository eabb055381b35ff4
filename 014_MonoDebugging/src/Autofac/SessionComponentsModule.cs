/*
 * Components module for one debugger session. It registers concrete classes whose session
 * attribute accepts this session's debugger type.
 */
using System;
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

    protected override bool ShouldRegisterType(Type type)
    {
      if (!type.IsClass || type.IsAbstract)
        return false;

      var sessionAttr = type.GetCustomAttribute<DebuggerSessionComponentAttribute>();
      // IsInstanceOfType makes the attribute's type a filter: the default base DebuggerType
      // matches every session, and a subclass matches only sessions of that kind. A class without
      // the attribute gives false.
      return sessionAttr?.DebuggerType.IsInstanceOfType(myDebuggerType) == true;
    }
  }
}
