// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.DummyLookupWindowManager): the lookup manager of a shell
// without UI, which an interactive one hides. Plain: it makes no lookups.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup
{
  public class DummyLookupWindowManager
  {
  }
}
