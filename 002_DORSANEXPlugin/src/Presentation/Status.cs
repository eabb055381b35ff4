/*
 * Status values published by IStatusPresenter: Processing, HasIssues or NoIssues.
 */
namespace DORSANEX.Plugin.Presentation
{
  public enum Status
  {
    Processing,
    HasIssues,
    NoIssues
  }
}
