// Stand-in for the IDE's context navigation (JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation
// .ContextNavigationProviderAttribute): marks a provider of a "Navigate To" menu item. Plain marker.
using System;

namespace JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ContextNavigationProviderAttribute : Attribute
  {
  }
}
