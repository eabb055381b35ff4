// Stand-in for the IDE's tree browsers
// (JetBrains.ReSharper.Feature.Services.Tree.TreeModelBrowserDescriptorPsi): the descriptor of a tree
// browser over code: its solution and a lifetime of its own.
using System;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Tooltips;
using JetBrains.IDE.TreeBrowser;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Feature.Services.Tree
{
  /// <summary>
  /// Gives subclasses the solution and a lifetime that lives until Dispose terminates its
  /// definition.
  /// </summary>
  public abstract class TreeModelBrowserDescriptorPsi : TreeModelBrowserDescriptor, IDisposable
  {
    private readonly LifetimeDefinition myLifetimeDefinition = new LifetimeDefinition { Id = "TreeModelBrowserDescriptorPsi" };
    protected readonly Lifetime myLifetime;
    protected readonly ISolution mySolution;

    protected TreeModelBrowserDescriptorPsi(ISolution solution, IUIApplication environment, ITooltipManager tooltipManager,
      IWindowsHookManager hookManager, IActionManager actionManager) : base(solution, environment, tooltipManager, hookManager, actionManager)
    {
      mySolution = solution;
      myLifetime = myLifetimeDefinition.Lifetime;
    }

    public void Dispose() => myLifetimeDefinition.Terminate();
  }
}
