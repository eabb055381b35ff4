using System;
using System.Linq.Expressions;

namespace DORSANEX.Plugin.Settings
{
  /// <summary>
  /// Application-wide settings of the analysis: whether it runs.
  /// </summary>
  public class DorsanexSettings
  {
    public bool IsEnabled;

    public static readonly Expression<Func<DorsanexSettings, bool>> IsEnabledExpr = settings => settings.IsEnabled;
  }
}
