// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.LookupAndParameterInfoLayoutersManager): lays out the
// popups beside a lookup so they don't overlap. Plain: holds nothing.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup
{
  public class LookupAndParameterInfoLayoutersManager
  {
  }
}
