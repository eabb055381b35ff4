using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.TreeBrowser;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// Writes what a tree model view shows to a stream as indented text or as XML, for descriptors that are
  /// <see cref="IExportableDescriptor"/>s.
  /// </summary>
  public static class TreeModelViewExport
  {
    public static void ExportTreeView(TreeModelView modelView, ExportTreeViewFormat format, bool onlySelection, Stream output,
      IProgressIndicator progress)
    {
      switch (format)
      {
        case ExportTreeViewFormat.PlainText:
          using (var writer = new StreamWriter(output, new UTF8Encoding(false), 1024, true))
            new TreeModelViewTextBuilder(modelView, writer) { OnlySelection = onlySelection }.VisitTreeModelView(modelView, progress);
          break;
        case ExportTreeViewFormat.Xml:
          var document = new XDocument();
          new TreeModelViewXmlBuilder(modelView, document) { OnlySelection = onlySelection }.VisitTreeModelView(modelView, progress);
          document.Save(output);
          break;
        default:
          throw new ArgumentOutOfRangeException("format");
      }
    }
  }
}
