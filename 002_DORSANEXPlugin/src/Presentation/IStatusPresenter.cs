/*
 * Publishes the overall Status: Processing, HasIssues or NoIssues.
 */
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Presentation
{
  public interface IStatusPresenter
  {
    IDataProvider<Status> ProcessingStatus { get; }
  }
}
