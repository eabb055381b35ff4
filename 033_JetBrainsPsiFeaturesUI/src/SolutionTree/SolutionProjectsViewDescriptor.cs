/*
 * Describes the solution-projects tree for the tree browser. It supplies the tree model passed in,
 * together with a presenter that turns solution and project nodes into a name and an icon. It also
 * enables quick search by project name and delegates export to the DevExpress tree export helper.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.Tooltips;
using JetBrains.IDE.TreeBrowser;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Resources;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.RichText;

namespace JetBrains.Psi.Features.UI.SolutionTree
{
  public sealed class SolutionProjectsViewDescriptor : TreeModelBrowserDescriptor, DevExpressTreeView.IExportableDescriptor
  {
    [NotNull]
    private readonly TreeModel myModel;
    [NotNull]
    private readonly StructuredPresenter<TreeModelNode, IPresentableItem> myPresenter;

    public SolutionProjectsViewDescriptor([NotNull] ISolution solution, [NotNull] IUIApplication environment, [NotNull] TreeModel model,
                                          [NotNull] ITooltipManager tooltipManager, [NotNull] IWindowsHookManager hookManager,
                                          [NotNull] IActionManager actionManager)
      : base(solution, environment, tooltipManager, hookManager, actionManager)
    {
      myModel = model;
      // Registers one presentation callback per value type; the presenter dispatches on the node's
      // value, so nodes holding other value types get no presentation from this presenter.
      myPresenter = new StructuredPresenter<TreeModelNode, IPresentableItem>();
      myPresenter.Present<IProject>(PresentBrowseResultRootValueModel);
      myPresenter.Present<ISolution>(PresentBrowseResultRootValueModel);
    }

    public override bool QuickSearchSupported
    {
      get { return true; }
    }

    public override bool QuickSearchMatches(TreeModelNode modelNode, string quickSearchText)
    {
      // Only project-model nodes can match; any other node is never found by quick search.
      var node = modelNode as SolutionProjectsModel.ProjectNode;
      if (node == null)
      {
        return false;
      }

      var projectName = node.Element.Name;
      // Case-insensitive substring match, so "core" matches "MyApp.Core". An empty search text
      // returns index 0 and therefore matches every node.
      return projectName.IndexOf(quickSearchText, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static void PresentBrowseResultRootValueModel(ISolution value, IPresentableItem item, TreeModelNode element, PresentationState state)
    {
      item.RichText = value.Name;
      // Solutions always get the solution-folder icon.
      item.Images.Add(ProjectModelThemedIcons.SolutionFolder.Id);
    }

    private static void PresentBrowseResultRootValueModel(IProject value, IPresentableItem item, TreeModelNode element, PresentationState state)
    {
      // The presentation service is looked up from the shell each time a project is presented, and
      // the icon comes from that service.
      var presentationService = Shell.Instance.GetComponent<ProjectModelElementPresentationService>();
      item.RichText = value.Name;
      item.Images.Add(presentationService.GetIcon(value));
    }

    public override TreeModel Model
    {
      get { return myModel; }
    }

    public override StructuredPresenter<TreeModelNode, IPresentableItem> Presenter
    {
      get { return myPresenter; }
    }

    public void ExportTreeView(DevExpressTreeView.TreeModelView modelView, Application.UI.TreeBrowser.ExportTreeViewFormat format,
      bool onlySelection, System.IO.Stream output, Application.Progress.IProgressIndicator progress)
    {
      // Delegates to the shared export helper, passing through the format, selection-only flag,
      // output stream and progress indicator.
      DevExpressTreeView.TreeModelViewExport.ExportTreeView(modelView, format, onlySelection, output, progress);
    }
  }
}
