/*
 * Supplies occurrence information for ConflictInfo items to the occurrence framework, which asks
 * IsApplicable before using the other lookups. Each lookup casts the occurrence to ConflictInfo
 * and forwards to its Occurrence property, which is either the inner occurrence or the wrapper
 * itself. Any other occurrence type yields null or an empty result, except in GetTextRange.
 */
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Feature.Services.Occurrences.OccurrenceInformation;
using JetBrains.ReSharper.Psi;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [SolutionFeaturePart]
  public class ConflictInfoProvider : IOccurrenceInformationProvider
  {
    public IDeclaredElementEnvoy GetTypeMember(IOccurrence occurrence)
    {
      ConflictInfo specificOccurrence = occurrence as ConflictInfo;
      // A non-ConflictInfo argument makes the null-conditional call return null instead of
      // throwing.
      return specificOccurrence?.Occurrence.GetTypeMember();
    }

    public IDeclaredElementEnvoy GetTypeElement(IOccurrence occurrence)
    {
      ConflictInfo specificOccurrence = occurrence as ConflictInfo;
      return specificOccurrence?.Occurrence.GetTypeElement();
    }

    public IDeclaredElementEnvoy GetNamespace(IOccurrence occurrence)
    {
      ConflictInfo specificOccurrence = occurrence as ConflictInfo;
      return specificOccurrence?.Occurrence.GetNamespace();
    }

    public OccurrenceMergeContext GetMergeContext(IOccurrence occurrence)
    {
      ConflictInfo specificOccurrence = occurrence as ConflictInfo;
      // Non-matching occurrences get the shared empty context rather than null.
      return specificOccurrence != null
        ? specificOccurrence.MergeContext : OccurrenceMergeContext.Empty;
    }

    public TextRange GetTextRange(IOccurrence occurrence)
    {
      var specificOccurrence = occurrence as ConflictInfo;
      // Unlike the other lookups, a non-ConflictInfo argument fails this assertion instead of
      // producing a default.
      Assertion.AssertNotNull(specificOccurrence, "specificOccurrence != null");
      return specificOccurrence.Occurrence.GetTextRange();
    }

    public ProjectModelElementEnvoy GetProjectModelElementEnvoy(IOccurrence occurrence)
    {
      ConflictInfo specificOccurrence = occurrence as ConflictInfo;
      return specificOccurrence?.Occurrence.GetProjectModelElementEnvoy();
    }

    public bool IsApplicable(IOccurrence occurrence)
    {
      return occurrence is ConflictInfo;
    }
  }
}
