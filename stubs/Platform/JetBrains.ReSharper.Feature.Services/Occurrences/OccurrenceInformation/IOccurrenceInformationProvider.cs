// Stand-in for the IDE's occurrences
// (JetBrains.ReSharper.Feature.Services.Occurrences.OccurrenceInformation.IOccurrenceInformationProvider): tells, for
// the occurrences it knows, what encloses them and how they merge.
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.Occurrences.OccurrenceInformation
{
  public interface IOccurrenceInformationProvider
  {
    IDeclaredElementEnvoy GetTypeMember(IOccurrence occurrence);
    IDeclaredElementEnvoy GetTypeElement(IOccurrence occurrence);
    IDeclaredElementEnvoy GetNamespace(IOccurrence occurrence);
    OccurrenceMergeContext GetMergeContext(IOccurrence occurrence);
    TextRange GetTextRange(IOccurrence occurrence);
    ProjectModelElementEnvoy GetProjectModelElementEnvoy(IOccurrence occurrence);
    bool IsApplicable(IOccurrence occurrence);
  }
}
