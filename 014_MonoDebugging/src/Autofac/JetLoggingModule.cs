/*
 * Attaches to every Autofac registration. After each activation, any public, writable, non-indexed
 * instance property of type ILogger is set to a logger for the instance's concrete type.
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

    protected override void AttachToComponentRegistration(IComponentRegistry componentRegistry, IComponentRegistration registration)
    {
      registration.Preparing += OnComponentPreparing;
      registration.Activated += (sender, e) => InjectLoggerProperties(e.Instance);
    }

    private static void InjectLoggerProperties(object instance)
    {
      var instanceType = instance.GetType();
      // The properties are found by reflection on every activation; nothing is cached between
      // instances.
      var properties = instanceType
                       .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                       .Where(p =>
                               p.PropertyType == typeof(ILogger) && p.CanWrite && p.GetIndexParameters().Length == 0);

      foreach (var property in properties)
        property.SetValue(instance, GetLogger(instanceType), null);
    }

    private static ILogger GetLogger(Type t)
    {
      return Logger.GetLogger(t);
    }
  }
}
