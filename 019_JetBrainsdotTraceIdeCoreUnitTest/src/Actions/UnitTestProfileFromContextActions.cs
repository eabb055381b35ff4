/*
 * Declares the profiling variants of the unit-test run actions and places them in existing menus
 * and groups through the IInsertFirst and IInsertLast markers. Each action takes its run behavior
 * from a framework base class and overrides only how the host is chosen. That host is the one
 * registered under PerformanceHostProvider.PerformanceProviderId, so the selected tests run under
 * the profiler instead of the plain runner. The zone marker makes the types here depend on the
 * unit-testing, control-kind, local-side and dotTrace zones.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Common.UnitTesting.ControlKindProviders;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.Common.Util.Shell.Remoting.Zones;
using JetBrains.dotTrace.Ide.Core.UnitTesting.Core.UnitTestHostProvider;
using JetBrains.DotTrace.Ide.Core.Common.Icons;
using JetBrains.DotTrace.DataStructures.Zones;
using JetBrains.ReSharper.Feature.Services.Actions;
using JetBrains.ReSharper.Feature.Services.Menu;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Actions;
using JetBrains.ReSharper.UnitTestFramework.Session.Actions;

namespace JetBrains.dotTrace.Ide.Core.UnitTesting.Core.Actions
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotCommonUnitTestingZone>, IRequire<IDotCommonControlKindProvidersZone>,
                            IRequire<ILocalSideZone>,
                            IRequire<IDotTraceZone>
  {
  }

  /// <summary>
  /// Appears in three places: the solution item Test group, the unit-test context menu and the
  /// run-from-context group.
  /// </summary>
  [ActionAttribute("Profile Unit Tests", Id = 9267, Icon = typeof (DotTraceThemedIcons.UtrProfile))]
  public class ProfileTestsInCurrentContextAction : UnitTestRunFromContextAction,
                                                    IInsertLast<IntoSolutionItemGroup_Test>,
                                                    IInsertLast<UnitTestContextMenuActionGroup>,
                                                    IInsertLast<UnitTestRunFromContextActionGroup>
  {
    protected override IHostProvider GetHostProvider()
    {
      // PerformanceHostProvider reports this same constant as its ID, so this lookup finds that
      // provider.
      return UnitTestHost.Instance.GetProvider(PerformanceHostProvider.PerformanceProviderId);
    }
  }

  /// <summary>
  /// Inserted first into the session context-menu group declared below, so it heads that submenu.
  /// </summary>
  [ActionAttribute("UnitTest.ProfileTestsInAllTargetFrameworks",
      "&In all target frameworks", Id = 336164614,
      Icon = typeof (DotTraceThemedIcons.UtrProfile))]
  public class UnitTestProfileInAllTargetFrameworks : UnitTestRunInAllTargetFrameworksBase,
                                                      IInsertFirst<
                                                          UnitTestSessionContextMenuProfileTestsFromContextAction>
  {
    protected override IHostProvider GetHostProvider()
    {
      return UnitTestHost.Instance.GetProvider(PerformanceHostProvider.PerformanceProviderId);
    }
  }

  /// <summary>
  /// This class is both an action group and a run-from-context action. It hosts
  /// UnitTestProfileInAllTargetFrameworks as its first child, and the Separated style sets it off
  /// inside the session context-menu group.
  /// </summary>
  [ActionGroup("UnitTest.SessionContextMenuProfileTestsFromContextAction",
      ActionGroupInsertStyles.Separated,
      Id = 335566614,
      Description = "Profile Un&it Tests",
      Text = "Profile Un&it Tests",
      Icon = typeof (DotTraceThemedIcons.UtrProfile))]
  public class UnitTestSessionContextMenuProfileTestsFromContextAction : UnitTestRunFromContextAction,
                                                                         IInsertLast<
                                                                             UnitTestSessionContextMenuRunFromContextActionGroup
                                                                             >
  {
    protected override IHostProvider GetHostProvider()
    {
      return UnitTestHost.Instance.GetProvider(PerformanceHostProvider.PerformanceProviderId);
    }
  }

  [ActionAttribute("Profile All Tests From Current Session",
      Id = 8402,
      Icon = typeof (DotTraceThemedIcons.UtrProfileAll))]
  public class ProfileAllTestsFromCurrentSessionAction : UnitTestSessionRunAllActionBase,
                                                         IInsertLast<UnitTestSessionRunAllActionGroup>
  {
    /// <summary>
    /// This base class asks for a descriptor rather than a provider. PerformanceHostProvider
    /// implements both, so the same id lookup serves here.
    /// </summary>
    protected override IHostProviderDescriptor GetHostProviderDescriptor()
    {
      {
        return UnitTestHost.Instance.GetProviderDescriptor(PerformanceHostProvider.PerformanceProviderId);
      }
    }
  }
}
