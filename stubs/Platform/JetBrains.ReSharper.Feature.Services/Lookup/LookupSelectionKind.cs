// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.LookupSelectionKind): a soft
// selection is shown but not completed by typing a non-identifier character; a hard one is.
namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  public enum LookupSelectionKind
  {
    Soft,
    Hard
  }
}
