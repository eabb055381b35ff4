// Stand-in for the IDE's language injection options
// (JetBrains.ReSharper.Feature.Services.OptionPages.LanguageInjections.InjectionNodeProvidersViewer): the injection
// providers of the solution. Plain: those given to it.
using System.Collections.Generic;
using JetBrains.ReSharper.Psi.Impl.Shared.InjectedPsi;

namespace JetBrains.ReSharper.Feature.Services.OptionPages.LanguageInjections
{
  public class InjectionNodeProvidersViewer
  {
    public List<IInjectionNodeProvider> AllProviders { get; } = new List<IInjectionNodeProvider>();
  }
}
