// Stand-in for the IDE's occurrences (JetBrains.ReSharper.Feature.Services.Occurrences; IOccurrence is stubs/Platform's):
// places found by a search or shown in a tree: a declared element, a reference to one, a project item. Plain: each keeps
// what it is given; its text is what it names; it opens nothing and knows no enclosing elements.
using JetBrains.Application.UI.PopupLayout;
using JetBrains.IDE;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Resolve;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.Occurrences
{
  /// <summary>What the occurrences below share.</summary>
  public abstract class PlainOccurrence : IOccurrence
  {
    public abstract OccurrenceType OccurrenceType { get; }
    public abstract bool IsValid { get; }
    public OccurrencePresentationOptions PresentationOptions { get; set; } = new OccurrencePresentationOptions();
    public virtual ISolution GetSolution() => null;

    public bool Navigate(ISolution solution, PopupWindowContextSource windowContext, bool transferFocus, TabOptions tabOptions = TabOptions.Default) =>
      false;

    public string DumpToString() => ToString();
    public TextRange GetTextRange() => TextRange.InvalidRange;
    public ProjectModelElementEnvoy GetProjectModelElementEnvoy() => null;
    public DeclaredElementEnvoy<ITypeMember> GetTypeMember() => null;
    public DeclaredElementEnvoy<ITypeElement> GetTypeElement() => null;
    public DeclaredElementEnvoy<INamespace> GetNamespace() => null;
  }

  /// <summary>A declared element itself, as an occurrence.</summary>
  public class DeclaredElementOccurrence : PlainOccurrence
  {
    private readonly IDeclaredElement myElement;

    public DeclaredElementOccurrence(IDeclaredElement element, OccurrenceType occurrenceType = OccurrenceType.Occurrence)
    {
      myElement = element;
      OccurrenceType = occurrenceType;
    }

    public override OccurrenceType OccurrenceType { get; }
    public override bool IsValid => myElement != null && myElement.IsValid();
    public IDeclaredElement GetDeclaredElement() => myElement;
    public override string ToString() => myElement?.ShortName;
  }

  /// <summary>A reference to a declared element, as an occurrence.</summary>
  public class ReferenceOccurrence : PlainOccurrence
  {
    public ReferenceOccurrence(IReference reference, IDeclaredElement target, OccurrenceType occurrenceType)
    {
      Reference = reference;
      Target = target;
      OccurrenceType = occurrenceType;
    }

    public IReference Reference { get; }
    public IDeclaredElement Target { get; }
    public override OccurrenceType OccurrenceType { get; }
    public override bool IsValid => Target != null && Target.IsValid();
    public override string ToString() => Reference?.GetName();
  }

  /// <summary>A project item (a project, a folder, a file), as an occurrence.</summary>
  public class ProjectItemOccurrence : PlainOccurrence
  {
    public ProjectItemOccurrence(IProjectItem projectItem)
    {
      ProjectItem = projectItem;
    }

    public IProjectItem ProjectItem { get; }
    public override OccurrenceType OccurrenceType => OccurrenceType.Occurrence;
    public override bool IsValid => ProjectItem != null && ProjectItem.IsValid();
    public override ISolution GetSolution() => ProjectItem?.GetSolution();
    public override string ToString() => ProjectItem?.Name;
  }
}
