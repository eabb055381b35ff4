/*
 * Declares a marker attribute that may be placed only on assemblies.
 */
using System;

namespace Mono.Debugging.Autofac
{
  [AttributeUsage(AttributeTargets.Assembly)]
  public class DebuggerAssemblyAttribute : Attribute
  {
  }
}
