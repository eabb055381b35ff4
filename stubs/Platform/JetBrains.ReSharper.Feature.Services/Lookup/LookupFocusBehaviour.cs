// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.LookupFocusBehaviour): when a
// lookup's selection is soft.
namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  public enum LookupFocusBehaviour
  {
    Hard,
    Soft,
    SoftOnPrefixReset,
    SoftOnPrefixChange
  }
}
