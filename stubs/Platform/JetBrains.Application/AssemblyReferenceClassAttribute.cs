// Stand-in for the IDE platform's component model (JetBrains.Application.AssemblyReferenceClassAttribute): names an
// assembly's marker class. Plain marker.
using System;

namespace JetBrains.Application
{
  [AttributeUsage(AttributeTargets.Assembly)]
  public sealed class AssemblyReferenceClassAttribute : Attribute
  {
    public AssemblyReferenceClassAttribute(Type type)
    {
    }
  }
}
