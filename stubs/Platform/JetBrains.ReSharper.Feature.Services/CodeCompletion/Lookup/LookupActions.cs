// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.LookupActions):
// the editor actions (arrows, Enter, Tab, Escape) a lookup handles while open. Plain: no keys are bound here; it
// records the lifetime they would be bound for.
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Feature.Services.CodeCompletion;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup
{
  public class LookupActions
  {
    public LookupActions(LookupBase lookup)
    {
      Lookup = lookup;
    }

    public LookupBase Lookup { get; }

    public bool AreHandlersAdded { get; private set; }

    public void AddActionHandlers(Lifetime lifetime, IExternalIntellisenseHost intellisenseHost)
    {
      AreHandlersAdded = true;
      lifetime.OnTermination(() => AreHandlersAdded = false);
    }
  }
}
