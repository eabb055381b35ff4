/*
 * Group node for a file-system folder in an architecture diagram. It collects nested graph
 * elements and is identified only by its folder path, so two instances for the same path are equal
 * and hash alike. It carries no edges of its own, and asking it for incoming or outgoing edges
 * throws.
 */
using System.Collections.Generic;
using System.IO;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Grouping;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  public class FileSystemFolderGroupNode: IDiagramGroupNode, ISolutionHolderNode
  {
    private readonly FileSystemPath myFileSystemPath;
    private int myLevel;
    private readonly ISolution mySolution;
    private readonly JetHashSet<IDiagramGraphElement> myNestedElements = new JetHashSet<IDiagramGraphElement>();

    public FileSystemFolderGroupNode(FileSystemPath fileSystemPath, ISolution solution)
    {
      myFileSystemPath = fileSystemPath;
      mySolution = solution;
    }

    /// <summary>
    /// Shows the folder's own name rather than the full path, so different folders with the same
    /// final name display identically.
    /// </summary>
    public string Name
    {
      get
      {
        return myFileSystemPath.Name;
      }
    }

    /// <summary>
    /// Always valid, and assignments are ignored.
    /// </summary>
    public bool IsValid
    {
      get { return true; }
      // ReSharper disable once ValueParameterNotUsed
      set { }
    }

    public ElementKind Kind { get; set; }

    public ICollection<IDiagramGraphElement> NestedElements
    {
      get { return myNestedElements; }
    }

    public int Level
    {
      get { return myLevel; }
      set { myLevel = value; }
    }

    public FileSystemPath FileSystemPath
    {
      get { return myFileSystemPath; }
    }
    
    /// <summary>
    /// Level, Kind and nested elements take no part in equality.
    /// </summary>
    protected bool Equals(FileSystemFolderGroupNode other)
    {
      return Equals(myFileSystemPath, other.myFileSystemPath);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((FileSystemFolderGroupNode)obj);
    }

    public override int GetHashCode()
    {
      // A null path hashes to 0, which matches Equals because two null paths compare equal.
      return myFileSystemPath != null ? myFileSystemPath.GetHashCode() : 0;
    }

    /// <summary>
    /// Both edge collections throw InvalidOperationException instead of returning empty, so callers
    /// must not treat this group like an ordinary node.
    /// </summary>
    public ICollection<IDiagramGraphEdge> Outcoming
    {
      get { throw new System.InvalidOperationException("getting outcoming references from FSFGroupNode"); }
    }

    public ICollection<IDiagramGraphEdge> Incoming
    {
      get { throw new System.InvalidOperationException("getting incoming references from FSFGroupNode"); }
    }

    public void Dump(TextWriter writer)
    {
      throw new System.NotSupportedException();
    }

    public ISolution Solution
    {
      get { return mySolution; }
    }
  }
}
