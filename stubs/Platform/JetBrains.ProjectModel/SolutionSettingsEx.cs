// Stand-in for the IDE platform's settings of a solution (JetBrains.ProjectModel: ISolution.GetSettingsStore): the
// settings as the solution sees them. Plain: the solution's settings store, else the shell's (one layer: every range
// reads the same entries).
using JetBrains.Application.Components;
using JetBrains.Application.Settings;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ProjectModel
{
  public static class SolutionSettingsEx
  {
    public static IContextBoundSettingsStore GetSettingsStore(this ISolution solution) =>
      ((solution as ComponentContainer)?.TryGetComponent<ISettingsStore>() ?? Shell.Instance.GetComponent<ISettingsStore>())
      .BindToContextTransient(ContextRange.ApplicationWide);
  }
}
