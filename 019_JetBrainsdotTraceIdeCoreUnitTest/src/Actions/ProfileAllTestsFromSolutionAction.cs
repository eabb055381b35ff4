/*
 * Adds a solution-wide "Profile All Tests" action that keeps all run behavior from
 * UnitTestRunSolutionActionsBase and changes only the host. It picks that host by scanning the
 * registered provider descriptors for a PerformanceHostProvider.
 */
using System.Linq;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Common.UnitTesting.ControlKindProviders;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.DotTrace.Ide.Core.Common.Icons;
using JetBrains.dotTrace.Ide.Core.UnitTesting.Core.UnitTestHostProvider;
using JetBrains.DotTrace.DataStructures.Zones;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Actions;
using JetBrains.ReSharper.UnitTestFramework.Session.Actions;

namespace JetBrains.dotTrace.Ide.Core.UnitTesting.Core.Actions
{
  [ActionAttribute("Profile All Tests From Solution", Id = 4525,
      Icon = typeof(DotTraceThemedIcons.UtrProfileAll))]
  public class ProfileAllTestsFromSolutionAction : UnitTestRunSolutionActionsBase,
                                                   IInsertLast<
                                                                       UnitTestRunSolutionActionsActionGroup>
  {
      protected override IHostProvider GetHostProvider()
      {
          // PerformanceHostProvider is its own descriptor, so OfType can pick it straight out of
          // the descriptor list. FirstOrDefault yields null when no such provider is registered.
          return UnitTestHost.Instance.GetProviderDescriptors()
              .OfType<PerformanceHostProvider>().FirstOrDefault();
      }
  }
}
