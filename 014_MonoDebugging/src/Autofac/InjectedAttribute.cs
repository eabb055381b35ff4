/*
 * Marks a property that the components modules fill through Autofac property injection.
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
