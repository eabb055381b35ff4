// Stand-in for the IDE platform's project-model changes (JetBrains.ProjectModel.ProjectModelChange and its visitors):
// what a transaction changed in the project model, as a tree of changes. Plain: a change holds its element, kinds
// and child changes.
using System;
using System.Collections.Generic;

namespace JetBrains.ProjectModel
{
  [Flags]
  public enum ProjectModelChangeType
  {
    NONE = 0,
    ADDED = 1,
    REMOVED = 2,
    PROPERTIES = 4,
    REFERENCE_TARGET = 8
  }

  public class ProjectModelChange
  {
    public ProjectModelChange(IProjectModelElement projectModelElement, ProjectModelChangeType changeType)
    {
      ProjectModelElement = projectModelElement;
      ChangeType = changeType;
    }

    public IProjectModelElement ProjectModelElement { get; }
    public ProjectModelChangeType ChangeType { get; }
    public List<ProjectModelChange> Children { get; } = new List<ProjectModelChange>();

    public bool ContainsChangeType(ProjectModelChangeType changeType) => (ChangeType & changeType) != 0;

    public virtual void Accept(ProjectModelChangeDeltaVisitor visitor) => visitor.VisitDelta(this);
  }

  /// <summary>The change of a module reference.</summary>
  public class ProjectReferenceChange : ProjectModelChange
  {
    public ProjectReferenceChange(IProjectToModuleReference reference, ProjectModelChangeType changeType) : base(reference, changeType)
    {
      ProjectToModuleReference = reference;
    }

    public IProjectToModuleReference ProjectToModuleReference { get; }
  }

  public abstract class ProjectModelChangeDeltaVisitor
  {
    public abstract void VisitDelta(ProjectModelChange change);
  }

  /// <summary>Visits a change and its children: reference changes go to the first delegate, the others to the second.</summary>
  public class RecursiveProjectModelChangeDeltaVisitor : ProjectModelChangeDeltaVisitor
  {
    private readonly Action<ProjectModelChange> myReferenceChange;
    private readonly Action<ProjectModelChange> myItemChange;

    public RecursiveProjectModelChangeDeltaVisitor(Action<ProjectModelChange> referenceChange, Action<ProjectModelChange> itemChange)
    {
      myReferenceChange = referenceChange;
      myItemChange = itemChange;
    }

    public override void VisitDelta(ProjectModelChange change)
    {
      if (change is ProjectReferenceChange) myReferenceChange?.Invoke(change);
      else myItemChange?.Invoke(change);
      foreach (var child in change.Children) child.Accept(this);
    }
  }
}
