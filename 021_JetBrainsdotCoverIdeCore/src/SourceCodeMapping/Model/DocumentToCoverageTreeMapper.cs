using System;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.dotCover.Ide.Core.SourceCodeMapping.Model.Interface;
using JetBrains.dotCover.Ide.Core.SourceCodeMapping.Model.Psi;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace.Contract.CoverageTree;
using JetBrains.dotCover.Workspace.Contract.SourceCodeMapping;
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Files;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.SourceCodeMapping.Model
{
  [SolutionComponent]
  internal class DocumentToCoverageTreeMapper : IDocumentToCoverageTreeMapper
  {
    [NotNull] private readonly ISolution mySolution;
    [NotNull] private readonly IPsiServices myPsiServices;
    [NotNull] private readonly IShellLocks myShellLocks;

    public DocumentToCoverageTreeMapper([NotNull] ISolution solution, [NotNull] IPsiServices psiServices,
      [NotNull] IShellLocks shellLocks)
    {
      mySolution = solution;
      myPsiServices = psiServices;
      myShellLocks = shellLocks;
    }

    /// <summary>
    /// Tries to find <see cref="CoverageNodeId"/> by document offset
    /// </summary>
    /// <param name="documentOffset">Document and offset instance</param>
    /// <param name="snapshotContainer">Light container which corresponds to particular coverage snapshot</param>
    /// <param name="coverageNodeId">Coverage tree node ID if success (otherwise - null)</param>
    /// <returns>True if success, otherwise - false</returns>
    public bool TryGetCoverageNodeIdByDocumentOffset(DocumentOffset documentOffset,
      ILightContainer snapshotContainer, out CoverageNodeId coverageNodeId)
    {
      // The offset must match the committed PSI tree; an uncommitted document would map the offset
      // to stale nodes.
      myPsiServices.Files.AssertAllDocumentAreCommitted();
      coverageNodeId = null;

      var psiSourceFile = documentOffset.Document.GetPsiSourceFile(mySolution);
      if (psiSourceFile == null)
        return false;
      // The range covers the single character after the offset (if any), so a caret at the start of a token
      // still finds that token's node.
      var endOffset = Math.Min(documentOffset.Offset + 1, documentOffset.Document.GetTextLength());
      var docRange = new DocumentRange(documentOffset.Document, new TextRange(documentOffset.Offset, endOffset));

      var psiFile = psiSourceFile.GetPsiFile(KnownLanguage.ANY, docRange);
      if (psiFile == null)
        return false;

      var rangeNodes = psiFile.Translate(docRange);
      var node = psiFile.FindNodeAt(rangeNodes);
      if (node == null)
        return false;

      // as we've found a node, we need to convert it to a proper class that is independent from solution current state
      SourceCodeInfo sourceCodeInfo = PsiSourceCodeInfoFactory.CreateSourceCodeInfoByTreeNode(node);
      if (sourceCodeInfo == null)
        return false; // we've found a node, but failed to construct source code info

      // The mapper is taken from the snapshot's container, so the same source position can resolve
      // to different nodes in different snapshots.
      var sourceCodeToCoverageTreeMapper = snapshotContainer.GetComponent<ISourceCodeToCoverageTreeMapper>();

      // Null here means the snapshot has no node for this code, which the caller sees as false.
      coverageNodeId = sourceCodeToCoverageTreeMapper.TryFindCoverageNode(sourceCodeInfo);

      return coverageNodeId != null;
    }
  }
}
