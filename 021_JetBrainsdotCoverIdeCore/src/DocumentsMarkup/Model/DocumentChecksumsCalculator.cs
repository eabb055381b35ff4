using System;
using System.IO;
using System.Text;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;
using JetBrains.Text;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model
{
  /// <summary>
  /// Checksums of a document's text as UTF-8 bytes, which for a file saved as UTF-8 are those of the file.
  /// </summary>
  [SolutionComponent]
  public class DocumentChecksumsCalculator : IDocumentChecksumsCalculator
  {
    public byte[] Checksum(IDocument document, Guid algorithmId)
    {
      using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(GetDocumentBufferForChecksumCalculation(document).GetText())))
        return Checksum(stream, algorithmId);
    }

    public byte[] Checksum(Stream stream, Guid algorithmId)
    {
      using (var algorithm = ChecksumAlgorithmsHelper.CreateHashAlgorithm(algorithmId))
        return algorithm.ComputeHash(stream);
    }

    protected virtual IBuffer GetDocumentBufferForChecksumCalculation(IDocument document) => document.Buffer;
  }
}
