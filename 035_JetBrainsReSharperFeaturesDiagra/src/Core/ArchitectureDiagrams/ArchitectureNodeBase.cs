/*
 * Base types for architecture diagram elements, which refer to project-model elements by a direct
 * reference, a pointer, or only an identifier. Equality and hashing use SolutionIdentifier alone,
 * so two elements built with the same identifier count as the same element whatever else they
 * hold. The node subclass adds incoming and outgoing edge sets and starts valid.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Grouping;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  [DebuggerDisplay("Name = {Name}, Kind = {Kind}")]
  public abstract class ArchitectureGraphElementBase :
      IProjectModelGraphElement,
      ISolutionHolderNode
  {
    [CanBeNull]
    private IProjectModelElementPointer myProjectItemPointer;
    private readonly string mySolutionIdentifier;
    private readonly string myName;
    private readonly IProjectModelElement myProjectModelElement;
    [CanBeNull]
    private ISolution mySolution;

    protected ArchitectureGraphElementBase(
      ISolution solution,
      IProjectModelElementPointer projectItemPointer,
      string solutionIdentifier,
      string name
      )
    {
      mySolution = solution;
      myProjectItemPointer = projectItemPointer;
      mySolutionIdentifier = solutionIdentifier;
      myName = name;
      IsBinded = true;
    }

    /// <summary>
    /// Holds the element directly, and takes the solution from it only when the element is
    /// non-null.
    /// </summary>
    protected ArchitectureGraphElementBase(IProjectModelElement projectModelElement, string solutionIdentifier, string name)
    {
      myProjectModelElement = projectModelElement;
      mySolutionIdentifier = solutionIdentifier;
      myName = name;
      IsBinded = true;
      if (projectModelElement != null)
        mySolution = projectModelElement.GetSolution();
    }

    /// <summary>
    /// Unbound element with neither pointer nor solution until Bind is called, so
    /// GetProjectModelElement returns null meanwhile.
    /// </summary>
    protected ArchitectureGraphElementBase(
      string solutionIdentifier,
      string name
      )
    {
      myProjectItemPointer = null;
      mySolutionIdentifier = solutionIdentifier;
      myName = name;
      IsBinded = false;
    }

    /// <summary>
    /// A directly held element wins. Otherwise the pointer is resolved against the given solution,
    /// giving null if it no longer points to a valid element.
    /// </summary>
    [CanBeNull]
    public IProjectModelElement GetProjectModelElement(ISolution solution)
    {
      if(myProjectModelElement != null)
        return myProjectModelElement;

      if (myProjectItemPointer != null)
        return myProjectItemPointer.GetValidProjectElement(solution);
      return null;
    }

    public bool IsBinded
    {
      get;
      set;
    }

    public string SolutionIdentifier
    {
      get
      {
        return mySolutionIdentifier;
      }
    }

    public string Name
    {
      get
      {
        return myName;
      }
    }

    public bool IsValid
    {
      get;
      set;
    }

    public ElementKind Kind
    {
      get;
      set;
    }

    /// <summary>
    /// Replaces the pointer and solution. A directly held element from the constructor is readonly
    /// and still takes precedence in GetProjectModelElement.
    /// </summary>
    public void Bind(IProjectModelElement projectModelElement)
    {
      myProjectItemPointer = projectModelElement.CreatePointer();
      IsBinded = true;
      mySolution = projectModelElement.GetSolution();
    }

    public sealed override bool Equals(object obj)
    {
      var element = obj as ArchitectureGraphElementBase;
      if (element == null)
        return false;
      return Equals(element);
    }

    /// <summary>
    /// An element with a null identifier hashes to 0, and in Equals it matches no element.
    /// </summary>
    public sealed override int GetHashCode()
    {
      if (SolutionIdentifier == null)
        return 0;
      return SolutionIdentifier.GetHashCode();
    }

    public bool Equals([NotNull] ArchitectureGraphElementBase element)
    {
      if (element.SolutionIdentifier == null)
        return false;

      return element.SolutionIdentifier.Equals(SolutionIdentifier);
    }

    [CanBeNull]
    public ISolution Solution
    {
      get
      {
        return mySolution;
      }
    }
  }

  public class ArchitectureGraphNodeBase :
    ArchitectureGraphElementBase,
    IDiagramGraphNode
  {
    /// <summary>
    /// Edge collections are hash sets, so adding the same edge object twice keeps one entry.
    /// </summary>
    private readonly ICollection<IDiagramGraphEdge> myIncoming;
    private readonly ICollection<IDiagramGraphEdge> myOutgoing;

    protected ArchitectureGraphNodeBase(
      ISolution solution,
      IProjectModelElementPointer pointer,
      string solutionIdentifier,
      string name
      ) : base(solution, pointer, solutionIdentifier, name)
    {
      myOutgoing = new JetHashSet<IDiagramGraphEdge>();
      myIncoming = new JetHashSet<IDiagramGraphEdge>();
      // Nodes start valid, while the element base leaves IsValid false unless a subclass sets it.
      IsValid = true;
    }

    protected ArchitectureGraphNodeBase(
      string solutionIdentifier,
      string name
      ) : base(solutionIdentifier, name)
    {
      myOutgoing = new JetHashSet<IDiagramGraphEdge>();
      myIncoming = new JetHashSet<IDiagramGraphEdge>();
      IsValid = true;
    }

    public ICollection<IDiagramGraphEdge> Outcoming
    {
      get { return myOutgoing; }
    }

    public ICollection<IDiagramGraphEdge> Incoming
    {
      get { return myIncoming; }
    }

    public void Dump(TextWriter writer)
    {
      writer.WriteLine(Name);
    }
  }
}
