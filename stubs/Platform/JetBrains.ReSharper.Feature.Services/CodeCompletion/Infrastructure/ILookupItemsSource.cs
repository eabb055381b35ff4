// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.ILookupItemsSource): what a lookup lists: the
// items for an acceptance context, and how to select among them.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure
{
  public interface ILookupItemsSource
  {
    LookupItems.LookupItems GetLookupItems(LookupItemAcceptanceContext context);

    ILookupItemSelectionStrategy SelectionStrategy { get; }
  }
}
