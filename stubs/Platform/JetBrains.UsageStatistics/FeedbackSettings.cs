// Stand-in for the IDE platform's usage-statistics settings (JetBrains.UsageStatistics.FeedbackSettings): whether the
// user agreed to send anonymous activity logs; off until the user turns it on.
using JetBrains.Application.Settings;

namespace JetBrains.UsageStatistics
{
  [SettingsKey(typeof(WellKnownRootKeys.EnvironmentSettings), "Feedback settings")]
  public class FeedbackSettings
  {
    [SettingsEntry(false, "Send anonymous activity logs")]
    public readonly bool SendActivityLogs;
  }
}
