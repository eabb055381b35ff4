/*
 * Marks the classes that GlobalComponentsModule registers as global container components.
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
