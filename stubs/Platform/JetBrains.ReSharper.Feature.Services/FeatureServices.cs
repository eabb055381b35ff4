// Stand-in for the IDE's feature services (JetBrains.ReSharper.Feature.Services: zones, bulb actions, intentions,
// navigation by name, stack trace paths): plain classes with the members called.
using System;
using System.Collections.Generic;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Controls.BulbMenu.Anchors;
using JetBrains.IDE.StackTrace;
using JetBrains.ProjectModel;
using JetBrains.TextControl;

namespace JetBrains.ReSharper.Feature.Services
{
  public interface ICodeEditingZone : IZone
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Daemon
{
  public interface DaemonZone : IZone
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Bulbs
{
  public interface IBulbAction
  {
    string Text { get; }
    void Execute(ISolution solution, ITextControl textControl);
  }

  /// <summary>A bulb action that changes the code in a transaction, then does what it returns with the editor.</summary>
  public abstract class BulbActionBase : IBulbAction
  {
    public abstract string Text { get; }

    protected abstract Action<ITextControl> ExecutePsiTransaction(ISolution solution, IProgressIndicator progress);

    public void Execute(ISolution solution, ITextControl textControl)
    {
      ExecutePsiTransaction(solution, null)?.Invoke(textControl);
    }

    /// <summary>Plain: the tooltip text goes to the log, there being no editor to show it in.</summary>
    protected static void ShowTooltip(ITextControl textControl, string text) => JetBrains.Util.Logger.LogMessage(text);
  }
}

namespace JetBrains.ReSharper.Feature.Services.Intentions
{
  using JetBrains.ReSharper.Feature.Services.Bulbs;

  public static class IntentionsAnchors
  {
    public static readonly IAnchor QuickFixesAnchor = new InvisibleAnchor(null);
  }

  /// <summary>A bulb action placed under an anchor of the bulb menu. Plain: the bulb menu that reads it is not
  /// rebuilt.</summary>
  public class IntentionAction
  {
    public IntentionAction(IBulbAction bulbAction, IAnchor anchor)
    {
    }
  }

  public static class IntentionActionEx
  {
    public static IntentionAction ToQuickFixIntention(this IBulbAction bulbAction, IAnchor anchor) => new IntentionAction(bulbAction, anchor);
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.FqnNavigation
{
  public enum ElementKind
  {
    Type,
    Member
  }

  /// <summary>What to navigate to, by kind and name.</summary>
  public class Element
  {
    public Element(ElementKind kind, string fqn)
    {
      Kind = kind;
      Fqn = fqn;
    }

    public ElementKind Kind { get; }
    public string Fqn { get; }
  }

  public class FqnNavigator
  {
    /// <summary>Plain: where to go goes to the log, there being no editor to open.</summary>
    public void NavigateTo(Element element) => JetBrains.Util.Logger.LogMessage($"Navigate to {element.Kind} {element.Fqn}");
  }
}

namespace JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace
{
  public static class StackTracePathResolver
  {
    /// <summary>The project file of the solution with the file name, or null.</summary>
    public static IProjectFile TryResolveProjectFile(StackTracePathResolverCache cache, string path, string fileName) =>
      cache.TryGetProjectFile(fileName);
  }
}

namespace JetBrains.IDE.StackTrace
{
  /// <summary>The project files of the solution by file name. Plain: the files given to it.</summary>
  public class StackTracePathResolverCache
  {
    private readonly Dictionary<string, IProjectFile> myFiles = new Dictionary<string, IProjectFile>(StringComparer.OrdinalIgnoreCase);

    public void Add(IProjectFile projectFile)
    {
      lock (myFiles) myFiles[projectFile.Location.Name] = projectFile;
    }

    public IProjectFile TryGetProjectFile(string fileName)
    {
      lock (myFiles) return myFiles.TryGetValue(fileName, out var file) ? file : null;
    }
  }
}
