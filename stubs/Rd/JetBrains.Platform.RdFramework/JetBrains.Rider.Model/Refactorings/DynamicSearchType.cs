// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.DynamicSearchType): which
// searches for dynamic and structurally compatible usages a rename offers.
namespace JetBrains.Rider.Model.Refactorings
{
  public enum DynamicSearchType
  {
    None,
    Searching,
    SearchingAndStructural
  }
}
