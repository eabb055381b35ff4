/*
 * Represents a namespace as a group box in a diagram graph. It has no edges, holds a set of nested
 * elements and is identified by the namespace it wraps. NamespaceGrouping creates these nodes,
 * stores them in the graph's custom elements keyed by namespace and nests them under an enclosing
 * namespace group. The name is computed once, from this node's immediate parent in the graph when
 * Name is first read.
 */
using System;
using System.Collections.Generic;

using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ReSharper.Psi;
using JetBrains.Util;


namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams
{
  public class NamespaceGroupNode : IDiagramGroupNode
  {
    private readonly INamespace myNamespace;
    private readonly IDiagramGraph myGraph;
    private int myLevel;
    private string myCachedName;

    /// <summary>
    /// Hash set, so a repeated element is stored once.
    /// </summary>
    private readonly JetHashSet<IDiagramGraphElement> myNestedElements =
      new JetHashSet<IDiagramGraphElement>();

    public NamespaceGroupNode(INamespace ns, IDiagramGraph graph)
    {
      myNamespace = ns;
      myGraph = graph;
    }

    public string Name
    {
      // Cached after the first read, so later changes to the node's parent in the graph do not
      // change it.
      get { return myCachedName ?? (myCachedName = GetName()); }
    }

    private string GetName()
    {
      // A top-level node, one without a namespace group as parent, shows the short name. Under a
      // namespace group it shows the qualified name, unless its namespace equals the parent's.
      if (myGraph.GetImmediateParent(this) is NamespaceGroupNode parentNode)
      {
        var nsData = myNamespace;

        if (nsData != null && nsData.Equals(parentNode.Namespace))
        {
          return string.Format("...\\{0}", myNamespace.ShortName);
        }

        return myNamespace.QualifiedName;
      }

      return myNamespace.ShortName;
    }

    public bool IsValid
    {
      get { return Namespace.IsValid(); }
      set { throw new NotImplementedException("setting IsValid for NamespaceGroupNode"); }
    }

    public ICollection<IDiagramGraphEdge> Outcoming
    {
      get { return EmptyList<IDiagramGraphEdge>.InstanceList; }
    }

    public ICollection<IDiagramGraphEdge> Incoming
    {
      get { return EmptyList<IDiagramGraphEdge>.InstanceList; }
    }

    public void Dump(System.IO.TextWriter writer) { throw new NotImplementedException(); }

    public ICollection<IDiagramGraphElement> NestedElements
    {
      get { return myNestedElements; }
    }

    public int Level
    {
      get { return myLevel; }
      set { myLevel = value; }
    }

    public INamespace Namespace
    {
      get { return myNamespace; }
    }

    /// <summary>
    /// Equality and hash code depend only on the wrapped namespace, so nodes for the same namespace
    /// count as one in hash sets.
    /// </summary>
    protected bool Equals(NamespaceGroupNode other)
    {
      return Equals(myNamespace, other.myNamespace);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      if (obj.GetType() != GetType())
        return false;
      return Equals((NamespaceGroupNode)obj);
    }

    public override int GetHashCode()
    {
      return (myNamespace != null ? myNamespace.GetHashCode() : 0);
    }
  }
}
