/*
 * Hooks every component registration: OnComponentPreparing runs on Preparing. After activation,
 * each public, writable, non-indexed instance property typed exactly ILogger receives a logger for
 * the instance's runtime type.
 */
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Core;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Autofac
{
  public partial class JetLoggingModule : global::Autofac.Module
  {
    public static readonly JetLoggingModule Instance = new JetLoggingModule();

    protected override void AttachToComponentRegistration(IComponentRegistry componentRegistry,
                                                          IComponentRegistration registration)
    {
      registration.Preparing += OnComponentPreparing;
      registration.Activated += (sender, e) => InjectLoggerProperties(e.Instance);
    }

    private static void InjectLoggerProperties(object instance)
    {
      Type instanceType = instance.GetType();

      PropertyInfo[] properties =
        instanceType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.PropertyType == typeof(ILogger) && p.CanWrite && p.GetIndexParameters().Length == 0)
                    .ToArray();

      foreach (PropertyInfo property in properties)
      {
        // The logger is keyed on the runtime type, so a property declared on a base class gets the
        // derived class's logger.
        property.SetValue(instance, GetLogger(instanceType), null);
      }
    }

    private static ILogger GetLogger(Type t)
    {
      return Logger.GetLogger(t);
    }
  }
}
