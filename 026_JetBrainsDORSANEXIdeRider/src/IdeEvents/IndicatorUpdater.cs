/*
 * Keeps the status bar indicator in step with the analysis. It combines the count of active issues
 * with the processing state and passes each combined value to the host, together with a fixed
 * progress value of 0.5.
 */
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.IdeEvents;
using DORSANEX.Plugin.Interfaces.Services;
using JetBrains.Application.changes;
using JetBrains.Common.Util;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Lifetimes;

namespace JetBrains.DORSANEX.Ide.Rider.IdeEvents
{
  public class IndicatorUpdater
  {
    public IndicatorUpdater(Lifetime lifetime, ICodebaseFilterService codebaseFilterService, IDataProvider<ProcessingState> processingState, DorsanexHost dorsanexHost)
    {
      codebaseFilterService.ActiveIssues.CreateCountProvider(lifetime).Combine(processingState).Subscribe(lifetime, (issuesCount, state) => { dorsanexHost.UpdateIndicator(state, issuesCount, 0.5); });
    }
  }
}
