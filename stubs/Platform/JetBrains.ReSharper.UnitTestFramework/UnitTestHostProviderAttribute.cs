// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.UnitTestHostProviderAttribute):
// marks a host provider that the shell creates and registers with the unit-test host. Plain marker.
using System;

namespace JetBrains.ReSharper.UnitTestFramework
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class UnitTestHostProviderAttribute : Attribute
  {
  }
}
