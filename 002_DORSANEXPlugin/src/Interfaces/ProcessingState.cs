/*
 * The two states the pipeline stages report: Processing or Ready.
 */
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Interfaces
{
  public enum ProcessingState
  {
    Processing,
    Ready
  }
}
