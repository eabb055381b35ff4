/*
 * Adds an Autofac scanning extension that registers each scanned type as a service under all of
 * its base classes except object.
 */
using System;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Autofac.Features.Scanning;

namespace Mono.Debugging.Autofac
{
  public static class RegistrationEx
  {
    public static IRegistrationBuilder<TLimit, ScanningActivatorData, DynamicRegistrationStyle>
      AsBaseTypes<TLimit>(
        this IRegistrationBuilder<TLimit, ScanningActivatorData, DynamicRegistrationStyle>
          registration)
    {
      // Walks the BaseType chain upward, nearest first; for C : B : A the services are B and A.
      // The type itself and its interfaces are not added.
      return registration.As(type =>
      {
        var typeInfo = type.GetTypeInfo();
        var baseTypes = new System.Collections.Generic.List<Type>();
        while (true)
        {
          var baseType = typeInfo.BaseType;
          // The walk stops at object, matched by full name. A null base, as with an interface,
          // ends it with an empty list.
          if (baseType == null || baseType.FullName == "System.Object") break;
          baseTypes.Add(baseType);
          typeInfo = baseType.GetTypeInfo();
        }

        return baseTypes;
      });
    }
  }
}
