// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope.ScopeCategoryUIProviderAttribute): registers a scope
// category with its priority. Plain marker.
using System;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ScopeCategoryUIProviderAttribute : Attribute
  {
    public double Priority { get; set; }
  }
}
