// Stand-in for the IDE's tree export (JetBrains.Platform.UIInteractive.Ide.TreeBrowser.ExportTreeProviderBase): a
// shell component that exports the tree of a data context in a format; the export action finds the applicable
// provider, takes its exporter and runs it on the stream the user chose. Plain: Export runs it at once.
using System;
using System.IO;
using System.Windows.Forms;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.StdApplicationUI;
using JetBrains.Application.UI.Progress;
using JetBrains.Application.UI.TreeBrowser;

namespace JetBrains.Platform.UIInteractive.Ide.TreeBrowser
{
  public abstract class ExportTreeProviderBase
  {
    protected ExportTreeProviderBase(UITaskExecutorSwitchingImplementation taskExecutor, IMainWindow mainWindow)
    {
      TaskExecutor = taskExecutor;
      MainWindow = mainWindow;
    }

    public UITaskExecutorSwitchingImplementation TaskExecutor { get; }
    public IMainWindow MainWindow { get; }

    public abstract bool IsApplicable(IDataContext context, ExportTreeViewFormat exportFormat);

    public abstract Action<IProgressIndicator, Stream> GetExporter(IDataContext context, ExportTreeViewFormat exportFormat, bool onlySelection,
      out string title, out IWin32Window uiParent);

    /// <summary>Exports to the stream; false when the provider has no exporter for the context.</summary>
    public bool Export(IDataContext context, ExportTreeViewFormat exportFormat, bool onlySelection, Stream output)
    {
      if (!IsApplicable(context, exportFormat))
        return false;
      var exporter = GetExporter(context, exportFormat, onlySelection, out var title, out var uiParent);
      if (exporter == null)
        return false;
      TaskExecutor.Execute(title, progress => exporter(progress, output));
      return true;
    }
  }
}
