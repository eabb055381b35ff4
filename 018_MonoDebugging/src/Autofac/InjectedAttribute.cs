/*
 * Marks properties as injected; the Assign flag makes JetBrains tooling treat them as written.
 */
using System;
using JetBrains.Annotations;

namespace Mono.Debugging.Autofac
{
  [AttributeUsage(AttributeTargets.Property)]
  [MeansImplicitUse(ImplicitUseKindFlags.Assign)]
  public class InjectedAttribute : Attribute
  {
  }
}
