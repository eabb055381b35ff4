// Stand-in for the IDE's parameter info
// (JetBrains.ReSharper.Feature.Services.ParameterInfo.AsyncLookupParameterInfoHandler): computes the parameter info of
// a lookup's selected item and hands itself over when done. Plain: the context is the selected item's candidates
// provider, computed at once.
using System;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup;

namespace JetBrains.ReSharper.Feature.Services.ParameterInfo
{
  public class AsyncLookupParameterInfoHandler
  {
    private AsyncLookupParameterInfoHandler(LookupBase lookup)
    {
      Lookup = lookup;
      Context.Value = lookup.GetSelection().Item?.AsParameterInfoCandidatesProvider();
    }

    public LookupBase Lookup { get; }

    public IProperty<IParameterInfoCandidatesProvider> Context { get; } =
      new Property<IParameterInfoCandidatesProvider>("AsyncLookupParameterInfoHandler.Context");

    public static void DoWithHandler(Lifetime lifetime, LookupBase lookup, bool forceShow, Action<AsyncLookupParameterInfoHandler> action)
    {
      if (lifetime.IsAlive) action(new AsyncLookupParameterInfoHandler(lookup));
    }
  }
}
