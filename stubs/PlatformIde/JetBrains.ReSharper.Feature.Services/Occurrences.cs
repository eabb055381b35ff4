// Stand-in for the IDE's occurrences (JetBrains.ReSharper.Feature.Services.Occurrences; IOccurrence is stubs/Platform's):
// places found by a search or shown in a tree: a declared element, a reference to one, a project item. Plain: each keeps
// what it is given; its text is what it names; it opens nothing. Its member, type and namespace are those of the element
// it names, or, for a reference, of the declarations around the reference.
using JetBrains.Application.UI.PopupLayout;
using JetBrains.IDE;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Resolve;
using JetBrains.ReSharper.Psi.Tree;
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
    public virtual ProjectModelElementEnvoy GetProjectModelElementEnvoy() => null;

    /// <summary>The declared element the occurrence is in (none for a project item).</summary>
    protected virtual IDeclaredElement GetEnclosingElement() => null;

    public DeclaredElementEnvoy<ITypeMember> GetTypeMember() => Envoy(GetEnclosingElement() as ITypeMember);

    public DeclaredElementEnvoy<ITypeElement> GetTypeElement() =>
      Envoy(GetEnclosingElement() as ITypeElement ?? (GetEnclosingElement() as IClrDeclaredElement)?.GetContainingType());

    public DeclaredElementEnvoy<INamespace> GetNamespace() =>
      Envoy(GetEnclosingElement() as INamespace ?? GetTypeElement()?.GetValidDeclaredElement()?.GetContainingNamespace());

    private static DeclaredElementEnvoy<T> Envoy<T>(T element) where T : class, IDeclaredElement =>
      element == null ? null : new DeclaredElementEnvoy<T>(element);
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
    protected override IDeclaredElement GetEnclosingElement() => myElement;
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

    /// <summary>The member or type of the innermost declaration of one around the reference.</summary>
    protected override IDeclaredElement GetEnclosingElement()
    {
      for (var node = Reference?.GetTreeNode(); node != null; node = node.Parent)
        if (node is IDeclaration declaration && (declaration.DeclaredElement is ITypeMember || declaration.DeclaredElement is ITypeElement))
          return declaration.DeclaredElement;
      return null;
    }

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
    public override ProjectModelElementEnvoy GetProjectModelElementEnvoy() => ProjectItem == null ? null : new ProjectModelElementEnvoy(ProjectItem);
    public override string ToString() => ProjectItem?.Name;
  }
}
