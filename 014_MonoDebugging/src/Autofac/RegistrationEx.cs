/*
 * Adds AsBaseTypes to assembly-scanning registrations. Each scanned type is also exposed as every
 * ancestor class up to, but not including, System.Object. For example, C deriving from B deriving
 * from A is also registered as B and as A.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Autofac.Features.Scanning;

namespace Mono.Debugging.Autofac
{
  public static class RegistrationEx
  {
    public static IRegistrationBuilder<TLimit, ScanningActivatorData, DynamicRegistrationStyle> AsBaseTypes<TLimit>(this IRegistrationBuilder<TLimit, ScanningActivatorData, DynamicRegistrationStyle> registration)
    {
      return registration.As(type =>
      {
        var currentTypeInfo = type.GetTypeInfo();
        var baseTypes = new List<Type>();

        while (true)
        {
          var baseType = currentTypeInfo.BaseType;
          // ReSharper disable once PossibleNullReferenceException : What for "Object" is null?
          if (baseType == null || baseType.FullName == "System.Object")
            break;
          baseTypes.Add(baseType);
          currentTypeInfo = baseType.GetTypeInfo();
        }

        return baseTypes;
      });
    }
  }
}
