// Stand-in for the IDE's occurrences (JetBrains.ReSharper.Feature.Services.Occurrences): places found by a search or
// shown in a tree: a declared element, a reference to one, a project item. Plain: each keeps what it is given.
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Resolve;

namespace JetBrains.ReSharper.Feature.Services.Occurrences
{
  public enum OccurrenceType
  {
    Occurrence,
    TextualOccurrence
  }

  public interface IOccurrence
  {
    OccurrenceType OccurrenceType { get; }
    bool IsValid { get; }
  }

  /// <summary>A declared element itself, as an occurrence.</summary>
  public class DeclaredElementOccurrence : IOccurrence
  {
    private readonly IDeclaredElement myElement;

    public DeclaredElementOccurrence(IDeclaredElement element, OccurrenceType occurrenceType = OccurrenceType.Occurrence)
    {
      myElement = element;
      OccurrenceType = occurrenceType;
    }

    public OccurrenceType OccurrenceType { get; }
    public bool IsValid => myElement != null && myElement.IsValid();
    public IDeclaredElement GetDeclaredElement() => myElement;
    public override string ToString() => myElement?.ShortName;
  }

  /// <summary>A reference to a declared element, as an occurrence.</summary>
  public class ReferenceOccurrence : IOccurrence
  {
    public ReferenceOccurrence(IReference reference, IDeclaredElement target, OccurrenceType occurrenceType)
    {
      Reference = reference;
      Target = target;
      OccurrenceType = occurrenceType;
    }

    public IReference Reference { get; }
    public IDeclaredElement Target { get; }
    public OccurrenceType OccurrenceType { get; }
    public bool IsValid => Target != null && Target.IsValid();
    public override string ToString() => Reference?.GetName();
  }

  /// <summary>A project item (a project, a folder, a file), as an occurrence.</summary>
  public class ProjectItemOccurrence : IOccurrence
  {
    public ProjectItemOccurrence(IProjectItem projectItem)
    {
      ProjectItem = projectItem;
    }

    public IProjectItem ProjectItem { get; }
    public OccurrenceType OccurrenceType => OccurrenceType.Occurrence;
    public bool IsValid => ProjectItem != null && ProjectItem.IsValid();
    public override string ToString() => ProjectItem?.Name;
  }
}
