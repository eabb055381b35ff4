/*
 * Checks the plugin's backend pieces one at a time, mostly against a test host from
 * CoverageTreeTests.CreateHost. The pieces are the settings behind the workspace host process and
 * debug options, document checksums, how notifications reach the front end, the coverage host
 * provider's availability answer, and options-page controls. Each test reads a derived value,
 * changes a setting or input, and reads the value again. So each derived value must follow the
 * settings store after it is built.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using JetBrains.Application.Processes;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.DocumentModel.Impl;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model;
using JetBrains.dotCover.ClientCore.Workspaces.Model.External;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal;
using JetBrains.dotCover.Ide.Core.EvaluationTracker.Model;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model;
using JetBrains.dotCover.RiderPlugin.Backend.DocumentsMarkup;
using JetBrains.dotCover.RiderPlugin.Backend.Options;
using JetBrains.dotCover.RiderPlugin.Backend.UnitTesting;
using JetBrains.dotCover.RiderPlugin.Backend.Workspaces;
using JetBrains.dotCover.RiderPlugin.Startup;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.IDE.UI.Options;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Debug;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Host.Features.Documents;
using JetBrains.ReSharper.Host.Features.UnitTesting;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.Rider.Model.Notifications;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;
using JetBrains.Util.Text;
using RiderCoverage;
using Xunit;
using ClientCoreWorkspaceParameters = JetBrains.dotCover.ClientCore.Workspaces.Model.External.DefaultWorkspaceHostProcessParameters;

namespace JetBrains.dotCover.RiderPlugin.Tests
{
  public class PluginTests
  {
    [Fact]
    public void HostProcessLogLevelAndKeptDataFollowTheSettings()
    {
      using (var host = CoverageTreeTests.CreateHost())
      {
        // Logging is off at first, so no log level is passed on. Once EnableLogging is set, the
        // level must equal the one a fresh ClientCore parameters object reports when built with a
        // LoggerProvider.
        Assert.Null(host.HostProcessParameters.LogLevel);
        host.Settings.SetValue((RiderWorkspaceHostProcessSettings s) => s.EnableLogging, true);
        Assert.NotNull(host.HostProcessParameters.LogLevel);
        Assert.Equal(new ClientCoreWorkspaceParameters(new LoggerProvider()).LogLevel, host.HostProcessParameters.LogLevel);

        // KeepIntermediateData follows the unit-testing setting KeepIntermediateCoverageResults
        // rather than a debug setting of its own.
        Assert.False(host.DebugModeOptions.KeepIntermediateData);
        host.Settings.SetValue((RiderUnitTestingSettings s) => s.KeepIntermediateCoverageResults, true);
        Assert.True(host.DebugModeOptions.KeepIntermediateData);
      }
    }

    [Fact]
    public void ChecksumIsOfTheTextWithTheFilesLineEndings()
    {
      // The calculator learns the document's original line endings from this operations object, so
      // the endings set on it decide which text is hashed.
      var operations = new HostDocumentOperationsImpl();
      var calculator = new RiderDocumentChecksumsCalculator(operations);
      // The stored text has LF endings only. With CrLf as the original endings, the hash must be
      // that of the text with each \n turned into \r\n. With Lf, it is the hash of the text as
      // stored.
      var document = new DocumentImpl("Game.cs", "class Game\n{\n}\n");
      operations.SetOriginalLineEndings(document, LineEnding.CrLf);
      using (var sha1 = SHA1.Create())
      {
        Assert.Equal(sha1.ComputeHash(Encoding.UTF8.GetBytes("class Game\r\n{\r\n}\r\n")), calculator.Checksum(document, HashAlgorithms.Sha1));
        operations.SetOriginalLineEndings(document, LineEnding.Lf);
        Assert.Equal(sha1.ComputeHash(Encoding.UTF8.GetBytes("class Game\n{\n}\n")), calculator.Checksum(document, HashAlgorithms.Sha1));
      }
    }

    [Fact]
    public void OperationsShowAsProgressAndOtherNotificationsAsBalloons()
    {
      using (var host = CoverageTreeTests.CreateHost())
      using (var operation = new LifetimeDefinition())
      {
        // An operation notification becomes a background task that cannot be cancelled and lasts
        // as long as the given lifetime. Its header is prefixed with "Unit Tests Coverage / " and
        // ends in "...".
        host.NotificationsSink.AddOperationNotification("Loading snapshot", operation.Lifetime);
        Assert.True(RiderCoverageHost.WaitUntil(() => host.BackgroundTasks.Tasks.Any(task => task.Header == "Unit Tests Coverage / Loading snapshot..." && !task.IsCancelable)));
        // Ending the lifetime removes the task. WaitUntil polls because the task list changes
        // asynchronously.
        operation.Terminate();
        Assert.True(RiderCoverageHost.WaitUntil(() => host.BackgroundTasks.Tasks.Count == 0));

        host.NotificationsSink.AddErrorNotification("The snapshot is corrupt");
        host.NotificationsSink.AddWarningNotification("Some tests have no coverage");
        // Errors and warnings go out as balloons in the order raised. An error goes out at ERROR
        // level and is marked important, and a warning goes out at INFO level.
        Assert.True(RiderCoverageHost.WaitUntil(() => host.Notifications.Sent.Count == 2));
        Assert.Equal(new[] {"ERROR Unit Tests Coverage: The snapshot is corrupt (important)", "INFO Unit Tests Coverage: Some tests have no coverage"},
          host.Notifications.Sent.Select(notification => notification.ToString()));
      }
    }

    [Fact]
    public void HostProviderAsksTheFrontEndAfterItsOwnCheck()
    {
      using (var host = CoverageTreeTests.CreateHost())
      {
        // The same launcher is passed for two of the provider's parameters, with raw snapshots
        // kept under the host folder.
        var profiler = new CoverageProfilerLauncher((host.Folder / "RawSnapshots").FullPath);
        var checker = new RiderUnitTestCoverageAvailabilityChecker();
        var provider = new RiderCoverageHostProvider(host.Registry, profiler, new ConfiguratorFacade(), new EvaluationTrackerFacade(), profiler, host.Settings,
          new CoverageSnapshotManager(), host.Locks, checker, new DependencyResolver());
        // Builds a test element of project Game.Tests on net48 with the given id. Both tests share
        // the project, so only the id differs.
        UnitTestElement Test(string id) =>
          new UnitTestElement(new UnitTestElementId(null, new Project("Game.Tests", "Game.Tests"), TargetFrameworkId.Create("net48"), id), UnitTestElementKind.Test, null);
        var available = Test("Game.Tests.Add");
        var refused = Test("Game.Tests.Reset");
        // The checker holds an answer only for the refused test. The provider returns
        // DefaultAvailable for the test without one and the checker's NotAvailable for the other.
        checker.Availabilities[refused] = HostProviderAvailability.NotAvailable;
        Assert.Equal(HostProviderAvailability.DefaultAvailable, provider.GetAvailability(available));
        Assert.Equal(HostProviderAvailability.NotAvailable, provider.GetAvailability(refused));
        Assert.True(new ZonesActivator().ActivatorEnabled());
      }
    }

    [Fact]
    public void OptionsPageControlsEditTheirSettings()
    {
      using (var lifetime = new LifetimeDefinition())
      {
        var settings = new SettingsStore();
        // The page edits a fresh settings store through a smart context, so each control writes
        // straight into that store.
        var page = new BeSimpleOptionsPage(lifetime.Lifetime, new OptionsSettingsSmartContext(settings));
        page.AddRadioOption(lifetime.Lifetime, "Keep intermediate results", (RiderUnitTestingSettings s) => s.KeepIntermediateCoverageResults,
          value => value ? "Keep" : "Delete", new[] {false, true});
        // The validator runs on the current text. It gives No path while the text is empty and
        // null once text is typed.
        page.AddTextBox(lifetime.Lifetime, "Unity Editor", (UnityEditorSettings s) => s.Path, validate: text => text.Length == 0 ? "No path" : null);

        var radio = (BeRadioGroup) page.Controls[0];
        Assert.Equal(new[] {"Delete", "Keep"}, radio.Options);
        radio.Select(1);
        Assert.True(settings.GetValue((RiderUnitTestingSettings s) => s.KeepIntermediateCoverageResults));
        // The text box sits in a grid, as the grid's second element.
        var textBox = (BeTextBox) ((BeGrid) page.Controls[1]).Elements[1].Control;
        Assert.Equal("No path", textBox.ValidationError);
        textBox.Type("/opt/Unity");
        Assert.Equal("/opt/Unity", settings.GetValue((UnityEditorSettings s) => s.Path));
        Assert.Null(textBox.ValidationError);
        // Each control's title becomes a search keyword of the page, in the order the controls
        // were added.
        Assert.Equal(new[] {"Keep intermediate results", "Unity Editor"}, page.Keywords);
      }
    }

    /// <summary>
    /// Settings entry for an editor path, kept under the plugin's root settings key. The
    /// options-page test edits it through a text box.
    /// </summary>
    [SettingsKey(typeof(RiderDotCoverSettings), "Unity Editor")]
    public class UnityEditorSettings
    {
      [SettingsEntry("", "Path")]
      public readonly string Path;
    }
  }
}
