// Stand-in for the IDE back end's unit-test hosts (JetBrains.ReSharper.Host.Features.UnitTesting
// .UnitTestHostProviderDescriptorAttribute): marks a host provider that describes itself to the front end. A marker.
using System;

namespace JetBrains.ReSharper.Host.Features.UnitTesting
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class UnitTestHostProviderDescriptorAttribute : Attribute
  {
  }
}
