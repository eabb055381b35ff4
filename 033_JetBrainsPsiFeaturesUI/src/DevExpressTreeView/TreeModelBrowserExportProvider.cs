/*
 * Offers tree export for tree-model browsers. IsApplicable accepts a data context whose tree
 * descriptor implements IExportableDescriptor. GetExporter reads the view and descriptor from the
 * context and returns a deferred action that makes the descriptor write the view to a stream while
 * reporting progress.
 */
using System;
using System.IO;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Progress;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.Application.StdApplicationUI;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.IDE.TreeBrowser;
using JetBrains.Platform.UIInteractive.Ide.TreeBrowser;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// Registered as a shell component that requires the interactive UI zone.
  /// </summary>
  [ShellComponent, ZoneMarker]
  public class TreeModelBrowserExportProvider : ExportTreeProviderBase, IRequire<IUIInteractiveZone>
  {
    public TreeModelBrowserExportProvider([NotNull] UITaskExecutorSwitchingImplementation uiTaskExecutorSwitchingImplementation, IMainWindow mainWindow = null)
      : base(uiTaskExecutorSwitchingImplementation, mainWindow)
    {
    }

    public override bool IsApplicable(IDataContext context, ExportTreeViewFormat exportFormat)
    {
      // Returns false when the context has no tree descriptor.
      if (!context.CheckAllNotNull(TreeModelBrowser.TREE_MODEL_DESCRIPTOR))
        return false;

      ITreeViewController controller = context.GetData<ITreeViewController>(TreeModelBrowser.TREE_MODEL_DESCRIPTOR);
      return controller is IExportableDescriptor;
    }

    /// <summary>
    /// Returns null when the view or descriptor is missing. The title and parent are set before the
    /// exportable check, so a descriptor that is not exportable still gets a title even though the
    /// result is null.
    /// </summary>
    public override Action<IProgressIndicator, Stream> GetExporter(IDataContext context, ExportTreeViewFormat exportFormat, bool onlySelection, out string title, out IWin32Window uiParent)
    {
      title = null;
      uiParent = null;

      TreeModelView view = context.GetData<TreeModelView>(TreeModelBrowserX.TREE_MODEL_VIEW);
      if (view == null)
        return null;

      var descriptor = context.GetData<ITreeViewController>(TreeModelBrowser.TREE_MODEL_DESCRIPTOR) as TreeModelBrowserDescriptorBase;
      if (descriptor == null)
        return null;

      title = descriptor.Title.Value;
      uiParent = view;

      IExportableDescriptor exportableView = descriptor as IExportableDescriptor;
      if (exportableView == null)
        return null;
      // The lambda captures the view, format and selection flag. The export runs only when the
      // caller invokes it with a progress indicator and an output stream.
      return (progress, output) => exportableView.ExportTreeView(view, exportFormat, onlySelection, output, progress);
    }
  }
}
