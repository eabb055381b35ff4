using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services
{
  /// <summary>
  /// Binds component events to handler methods of the form's code, which lives in the IDE: the IDE sends the
  /// handlers that exist, is asked to generate a handler that doesn't, and to show one.
  /// </summary>
  public class JetDefaultEventBindingService : EventBindingService
  {
    [NotNull] private readonly List<EventHandlerInfo> myHandlers;
    [NotNull] private readonly ISignal<EventHandlerInfo> myGenerateEventHandler;
    [NotNull] private readonly ISignal<string> myShowEventHandler;
    [NotNull] private readonly ILogger myLogger;

    public JetDefaultEventBindingService([NotNull] IServiceProvider provider, [NotNull] IEnumerable<EventHandlerInfo> existingHandlers,
      [NotNull] ISignal<EventHandlerInfo> generateEventHandler, [NotNull] ISignal<string> showEventHandler, [NotNull] ILogger logger)
      : base(provider)
    {
      myHandlers = existingHandlers.ToList();
      myGenerateEventHandler = generateEventHandler;
      myShowEventHandler = showEventHandler;
      myLogger = logger;
    }

    /// <summary>
    /// ComponentName_EventName, numbered when a handler of that name exists.
    /// </summary>
    protected override string CreateUniqueMethodName(IComponent component, EventDescriptor e)
    {
      var baseName = (component.Site?.Name ?? component.GetType().Name) + "_" + e.Name;
      var name = baseName;
      for (var i = 1; myHandlers.Any(handler => handler.Name == name); i++)
        name = baseName + "_" + i;
      return name;
    }

    /// <summary>
    /// Handlers whose parameters take the event's arguments: each parameter type is the event's argument type
    /// or one of its base types.
    /// </summary>
    protected override ICollection GetCompatibleMethods(EventDescriptor e)
    {
      var parameters = GetParameterTypes(e);
      return myHandlers
        .Where(handler => handler.ParameterTypes.Length == parameters.Length &&
                          parameters.Zip(handler.ParameterTypes, (type, name) => GetSelfAndBaseTypes(type).Any(t => t.FullName == name)).All(b => b))
        .Select(handler => handler.Name)
        .ToList();
    }

    protected override void UseMethod(IComponent component, EventDescriptor e, string methodName)
    {
      if (myHandlers.Any(handler => handler.Name == methodName))
        return;
      var handler = new EventHandlerInfo(methodName, GetParameterTypes(e).Select(type => type.FullName).ToArray());
      myHandlers.Add(handler);
      myLogger.Verbose("Generate event handler " + methodName);
      myGenerateEventHandler.Fire(handler);
    }

    protected override bool ShowCode(IComponent component, EventDescriptor e, string methodName)
    {
      myShowEventHandler.Fire(methodName);
      return true;
    }

    /// <summary>
    /// An empty handler name asks the IDE to show the form's code.
    /// </summary>
    protected override bool ShowCode()
    {
      myShowEventHandler.Fire(string.Empty);
      return true;
    }

    protected override bool ShowCode(int lineNumber) => ShowCode();

    [NotNull]
    private static Type[] GetParameterTypes([NotNull] EventDescriptor e)
    {
      return e.EventType.GetMethod("Invoke")?.GetParameters().Select(parameter => parameter.ParameterType).ToArray() ?? new Type[0];
    }

    [NotNull]
    private static IEnumerable<Type> GetSelfAndBaseTypes([CanBeNull] Type type)
    {
      for (; type != null; type = type.BaseType)
        yield return type;
    }
  }
}
