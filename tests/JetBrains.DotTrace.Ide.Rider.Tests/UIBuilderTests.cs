/*
 * Tests build the profiling-configuration editor from an option tree and check that each control
 * reads from and writes to the configuration entry it was built for. Kind is a test node that only
 * groups children, so a test can assemble any tree. Entry gives each test a fresh configuration,
 * and Lines pulls out the editor's option rows so they can be picked by position. The last test
 * drives the IDE shell model instead: it changes OS and runtime, picks a template, edits it, and
 * reads back the XML that the profile request produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DotTrace.Ide.Rider.ProfilingConfigurations;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Configurations;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Info;
using JetBrains.ReSharper.Host.Platform.Icons;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using ProfilerFrontEnd;
using Xunit;

namespace JetBrains.DotTrace.Ide.Rider.Tests
{
  public class UIBuilderTests
  {
    /// <summary>
    /// A node whose only content is the children given to its constructor, so each test can nest
    /// option nodes and kinds freely.
    /// </summary>
    private sealed class Kind : Node
    {
      private readonly Node[] myChildren;

      public Kind(params Node[] children)
      {
        myChildren = children;
      }

      /// <summary>
      /// Builds a new list from the array on each read, so a caller that changes the returned list
      /// leaves the node's children unchanged.
      /// </summary>
      public override List<Node> Children => myChildren.ToList();
    }

    /// <summary>
    /// An enum-style option whose value type is int rather than an enum; the editor must refuse it
    /// with InvalidOperationException (see OptionsWithoutTargetOrEnumAreRejected).
    /// </summary>
    private sealed class IntNode : EnumValueNode<int>
    {
      protected override IEnumerable<int> Values => new[] {1};
      public override Dictionary<Type, string> BindTo => new Dictionary<Type, string> {{typeof(PerformanceInfo), "MeterKind"}};
    }

    /// <summary>
    /// A new entry on every call, so one test's edits never reach another; ControlKind.Manual is
    /// the starting state that the first test relies on when it expects "start immediately" to be
    /// enabled.
    /// </summary>
    private static ConfigurationEntry Entry() =>
      new ConfigurationEntry("My sampling", new ProfileConfiguration
      {
        Info = new PerformanceInfo(), Argument = new StandaloneArgument(), CoreOptions = new CoreOptions {ControlKind = ControlKind.Manual}
      });

    /// <summary>
    /// The editor's root grid holds the header with the name box at element 0 and a span grid of
    /// option rows at element 1; each row must hold exactly one control, or Single throws.
    /// </summary>
    private static List<BeControl> Lines(BeControl editor) => ((BeSpanGrid) ((BeGrid) editor).Elements[1].Control).Rows.Select(r => r.Single()).ToList();

    [Fact]
    public void EditorShowsAndBindsEachKindOfOption() => Lifetime.Using(lifetime =>
    {
      var entry = Entry();
      // Passing null as the unavailable text means the editor gets no notice block.
      var editor = UIBuilder.BuildEditorBeControl(lifetime,
        new Kind(new SamplingLinuxExperimental(), new Kind(new EnableJitInlining(), new SamplingMeterKinds())), entry, null, new IconHost());
      var lines = Lines(editor);

      // Header, then the nodes depth-first: the warning of the experimental kind, its start mode, child processes,
      // header and meter kind, then the nested kind's boolean and enum.
      Assert.IsType<BeTextBox>(((BeGrid) ((BeGrid) editor).Elements[0].Control).Elements[1].Control);
      Assert.StartsWith("Warning: Due to .NET Core limitations", ((BeLabel) lines[0]).Text.Value);
      Assert.NotNull(lines[0].Color);
      var manual = (BeRadioButton) lines[1];
      var startImmediately = (BeCheckbox) lines[2];
      var api = (BeRadioButton) lines[3];
      var childProcesses = (BeCheckbox) lines[4];
      Assert.Equal("Advanced", ((BeHeader) lines[5]).Text);
      var linuxMeterKinds = (BeComboBox) ((BeGrid) lines[6]).Elements[1].Control;
      var jitInlining = (BeCheckbox) lines[7];
      var meterKinds = (BeComboBox) ((BeGrid) lines[8]).Elements[1].Control;
      Assert.Equal(9, lines.Count);

      // The start-mode radio buttons exclude each other: choosing API clears Manual, disables
      // "start immediately" and writes ApiControl into CoreOptions, and choosing Manual again
      // reverses all three.
      api.Property.Value = true;
      Assert.False(manual.Property.Value);
      Assert.False(startImmediately.Enabled.Value);
      Assert.Equal(ControlKind.ApiControl, ((CoreOptions) entry.Configuration.CoreOptions).ControlKind);
      manual.Property.Value = true;
      Assert.True(startImmediately.Enabled.Value);
      Assert.Equal(ControlKind.Manual, ((CoreOptions) entry.Configuration.CoreOptions).ControlKind);

      startImmediately.Property.Value = false;
      childProcesses.Property.Value = true;
      jitInlining.Property.Value = true;
      var info = (PerformanceInfo) entry.Configuration.Info;
      Assert.False(info.StartImmediately);
      Assert.True(((StandaloneArgument) entry.Configuration.Argument).ProfileChildProcesses);
      Assert.True(info.EnableJitInlining);

      // The experimental Linux combo offers only wall-clock time, while the regular meter-kind
      // combo shows a label per value: "CPU time" and "Wall time".
      Assert.Equal(new object[] {MeterKind.Preset__WallClockTime}, linuxMeterKinds.Items);
      Assert.Equal(new[] {"CPU time", "Wall time"}, meterKinds.Presentations.Select(p => ((BeLabel) p).Text.Value));
      meterKinds.Selected.Value = MeterKind.Preset__WallClockTime;
      Assert.Equal(MeterKind.Preset__WallClockTime, info.MeterKind);

      // The name binding also runs from the entry to the editor, so renaming the entry updates the
      // header's text box.
      entry.Name.Value = "Renamed";
      Assert.Equal("Renamed", ((BeTextBox) ((BeGrid) ((BeGrid) editor).Elements[0].Control).Elements[1].Control).Text.Value);
    });

    [Fact]
    public void UnavailableConfigurationGetsANotice() => Lifetime.Using(lifetime =>
    {
      var text = UIBuilder.GetConfigurationUnavailableText(ProfilingAction.Attach);
      // With a notice text, the notice becomes the root grid's last element, a label that carries
      // the text and the ProfilingNotAvailable icon.
      var editor = (BeGrid) UIBuilder.BuildEditorBeControl(lifetime, new Kind(), Entry(), text, new IconHost());
      var notice = (BeGrid) editor.Elements.Last().Control;
      Assert.Equal(text, ((BeLabel) notice.Elements[1].Control).Text.Value);
      Assert.Equal("ProfilingNotAvailable", ((BeLabel) notice.Elements[1].Control).Icon.Value.Name);
      // An action value the method has no text for throws instead of returning a default text.
      Assert.Throws<ArgumentOutOfRangeException>(() => UIBuilder.GetConfigurationUnavailableText((ProfilingAction) 7));
    });

    [Fact]
    public void OptionsWithoutTargetOrEnumAreRejected() => Lifetime.Using(lifetime =>
    {
      // An option whose binding has no target for this entry throws ApplicationException, and the
      // int-valued IntNode throws InvalidOperationException.
      Assert.Throws<ApplicationException>(() => UIBuilder.BuildEditorBeControl(lifetime, new Kind(new EnableTpl()), Entry(), null, new IconHost()));
      Assert.Throws<InvalidOperationException>(() => UIBuilder.BuildEditorBeControl(lifetime, new Kind(new IntNode()), Entry(), null, new IconHost()));
    });

    [Fact]
    public void ActiveConfigurationOffersTheTreesKindsAndStartsProfilingsWithTheChosenOne() => Lifetime.Using(lifetime =>
    {
      // The offered templates follow OsAndRuntime: Linux with Mono yields only MonoTimeline, and
      // Windows with .NET yields the four kinds in tree order.
      var ide = new IdeShell(lifetime, "S");
      ide.Model.OsAndRuntime.Value = new OsAndRuntime(Os.Linux, JetBrains.Rider.Model.Runtime.Mono);
      Assert.Equal(new[] {"MonoTimeline"}, ide.Model.ConfigurationTemplates.Value.Select(t => t.Id));
      ide.Model.OsAndRuntime.Value = new OsAndRuntime(Os.Windows, JetBrains.Rider.Model.Runtime.Net);
      Assert.Equal(new[] {"Sampling", "Tracing", "LineByLine", "Timeline"}, ide.Model.ConfigurationTemplates.Value.Select(t => t.Id));

      // Selecting a template rebuilds ConfigurationEditor for it; the checkbox found there writes
      // into that template's configuration, and the profile request then serializes that
      // configuration.
      ide.Model.SelectedTemplate.Value = "Timeline";
      var profileChildProcesses = Lines(ide.Model.ConfigurationEditor.Value).OfType<BeCheckbox>().Single(c => c.Text == "Profile child processes");
      profileChildProcesses.Property.Value = true;

      ide.Model.ProfileRequest.Fire(new DotTraceProfileRequest("/app/App.exe", "", "/app", false, new List<EnvironmentVariable>(), null));
      // The started profile's XML must show TimelineInfo as the Info type and true for
      // ProfileChildProcesses, which proves the edit reached the request.
      var configuration = System.Xml.Linq.XElement.Parse(ide.HostManager.StartedProfiles.Single().ConfigurationXml);
      Assert.Equal("TimelineInfo", configuration.Element("Info").Attribute("type").Value);
      Assert.Equal("true", configuration.Element("Argument").Element("ProfileChildProcesses").Value);
    });
  }
}
