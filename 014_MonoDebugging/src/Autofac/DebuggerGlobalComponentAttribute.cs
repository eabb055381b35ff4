/*
 * Class marker that GlobalComponentsModule uses to choose types for registration.
 */
using System;
using JetBrains.Annotations;

namespace Mono.Debugging.Autofac
{
  [AttributeUsage(AttributeTargets.Class)]
  [MeansImplicitUse]
  public class DebuggerGlobalComponentAttribute : Attribute
  {
  }
}
