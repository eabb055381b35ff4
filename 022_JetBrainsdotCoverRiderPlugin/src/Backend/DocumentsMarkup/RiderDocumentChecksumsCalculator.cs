/*
 * Supplies the text used for document checksums with its line separators unified to the line
 * endings the document originally had, so the checksum follows the file's own ending style rather
 * than whatever separators the editor buffer currently holds.
 */
using JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model;
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Host.Features.Documents;
using JetBrains.Text;
using JetBrains.Util.Text;

namespace JetBrains.dotCover.RiderPlugin.Backend.DocumentsMarkup
{
  [SolutionComponent]
  internal class RiderDocumentChecksumsCalculator : DocumentChecksumsCalculator
  {
    private readonly HostDocumentOperationsImpl myDocumentOperationsImpl;

    public RiderDocumentChecksumsCalculator(HostDocumentOperationsImpl documentOperationsImpl)
    {
      myDocumentOperationsImpl = documentOperationsImpl;
    }


    protected override IBuffer GetDocumentBufferForChecksumCalculation(IDocument document)
    {
      // Line endings are looked up per document, so each document is converted to its own original
      // ending style.
      LineEnding originalLineEndings = myDocumentOperationsImpl.GetOriginalLineEndings(document);
      return new StringBuffer(LineEndings.UnifyLineSeparators(document.Buffer, originalLineEndings));
    }
  }
}
