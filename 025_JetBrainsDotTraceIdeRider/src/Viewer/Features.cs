using System;
using System.Collections.Generic;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Components;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.Controls.FileSystem;
using JetBrains.Application.UI.Controls.GotoByName;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.DotTrace.DataStructures.Processing;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.DotTrace.Features
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.DotTrace.Features.ConverterComponents.Local
{
  /// <summary>The processing of a snapshot that is converted before it opens.</summary>
  public class SnapshotProcessorComponent
  {
    public SnapshotProcessorComponent(ProcessingPipe processingPipe)
    {
      ProcessingPipe = processingPipe;
    }

    public ProcessingPipe ProcessingPipe { get; }
  }
}

namespace JetBrains.DotTrace.Features.Actions.CallTree
{
  [ActionGroup("CallTreeContextMenu", ActionGroupInsertStyles.Separated, Text = "Call Tree")]
  public class CallTreeContextMenu : IAction
  {
  }

  [Action("CallTreeNavigateBackAction", "Back")]
  public class CallTreeNavigateBackAction : IAction
  {
  }

  [Action("CallTreeNavigateForwardAction", "Forward")]
  public class CallTreeNavigateForwardAction : IAction
  {
  }

  [Action("CallTreeDoubleClickAndEnterAction", "Navigate to Code")]
  public class CallTreeDoubleClickAndEnterAction : IAction
  {
  }
}

namespace JetBrains.DotTrace.Features.Actions.TopMethods
{
  [ActionGroup("TopMethodsContextMenu", ActionGroupInsertStyles.Separated, Text = "Top Methods")]
  public class TopMethodsContextMenu : IAction
  {
  }
}

namespace JetBrains.DotTrace.Features.Export
{
  /// <summary>Shows the progress of an export.</summary>
  public interface IExportProgressSubmitter
  {
    void AddProgress(Lifetime lifetime, IProgressIndicatorModel progress);

    bool CanAddProgress();
  }
}

namespace JetBrains.DotTrace.Features.ShellComponents.Local
{
  using JetBrains.DotTrace.Features.Export;

  /// <summary>Shows an export's progress in the status bar; kept while its lifetime lives.</summary>
  public class StatusBarExportProgressSubmitter : IExportProgressSubmitter
  {
    private readonly List<IProgressIndicatorModel> myShown = new List<IProgressIndicatorModel>();

    public void AddProgress(Lifetime lifetime, IProgressIndicatorModel progress) =>
      lifetime.Bracket(() => myShown.Add(progress), () => myShown.Remove(progress));

    public bool CanAddProgress() => true;
  }

  /// <summary>File dialogs that start in the folder chosen last. Plain: the files to choose are set by the host's dialog.</summary>
  public class PersistentPathDialogs
  {
    private readonly Func<string, ChooseFileType, ICollection<FileSystemPath>> myOpenFiles;

    /// <param name="openFiles">The host's dialog: given the title and file types, the files chosen, or null when cancelled.</param>
    public PersistentPathDialogs(Func<string, ChooseFileType, ICollection<FileSystemPath>> openFiles)
    {
      myOpenFiles = openFiles;
    }

    public ICollection<FileSystemPath> OpenFilesDialog(string title, ChooseFileType fileType) => myOpenFiles(title, fileType);
  }
}

namespace JetBrains.DotTrace.Features.Goto
{
  /// <summary>The popup that goes to a method of the active snapshot.</summary>
  public static class GoToSnapshotMethodControllerBuilder
  {
    public static GotoByNameController Create(Lifetime popupLifetime, IComponentContainer container, IShellLocks locks) =>
      new GotoByNameController(popupLifetime, "Go to Snapshot Method");
  }
}

namespace JetBrains.DotTrace.Features.SnapshotComponents.Local.Timeline.Model
{
  /// <summary>The order of a timeline's thread channels.</summary>
  public interface ITimelineChannelsModel
  {
    IDataProvider<Comparison<WithPayload<ThreadId>>> ComparisonProvider { get; }
  }
}

namespace JetBrains.DotTrace.Features.Timeline.Threads
{
  using JetBrains.DotTrace.Features.SnapshotComponents.Local.Timeline.Model;

  /// <summary>The timeline's thread channels in the order of their ids.</summary>
  public class ChannelsContainer : ITimelineChannelsModel
  {
    public IDataProvider<Comparison<WithPayload<ThreadId>>> ComparisonProvider { get; } =
      DataProviders.Create<Comparison<WithPayload<ThreadId>>>((x, y) => x.Value.Id.CompareTo(y.Value.Id));
  }
}

namespace JetBrains.DotTrace.Features.Processing.Timeline
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.DotTrace.Features.Util
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.DotTrace.Common.Util
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.DotTrace.Common.Util.Helpers
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.DotTrace.Common.Dal.Interface.Snapshots
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.DotTrace.DalInterface.Timeline
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.DotTrace.Common.DalInterface.Zones
{
  /// <summary>The snapshot's analysis features.</summary>
  [ZoneDefinition]
  public interface ISnapshotFeaturesZone : IZone
  {
  }
}

namespace JetBrains.DotTrace.DalInterface.Zones
{
  /// <summary>Timeline snapshots.</summary>
  [ZoneDefinition]
  public interface ITimelineSnapshotZone : IZone
  {
  }
}
