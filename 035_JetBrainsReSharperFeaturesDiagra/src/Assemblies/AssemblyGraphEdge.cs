/*
 * Directed edge of the assembly dependency graph, running from a referencing assembly node to a
 * referenced one. It has an empty name and starts valid. It dumps itself as a "source -> target"
 * line built from the node names.
 */
using System.IO;
using JetBrains.Application.UI.Diagramming.API;

namespace JetBrains.ReSharper.Features.Diagramming.Assemblies
{
  internal class AssemblyGraphEdge : IDiagramGraphEdge
  {
    #region Data

    private readonly AssemblyGraphNode mySource;
    private readonly AssemblyGraphNode myTarget;

    #endregion

    #region Methods

    #endregion

    #region Instance

    public AssemblyGraphEdge(AssemblyGraphNode source, AssemblyGraphNode target)
    {
      mySource = source;
      myTarget = target;
      IsValid = true;
    }

    #endregion

    #region IDiagramGraphEdge

    public string Name
    {
      get
      {
        return "";
      }
    }

    public bool IsValid
    {
      get;
      set;
    }

    public IDiagramGraphNode Source
    {
      get
      {
        return mySource;
      }
    }

    public IDiagramGraphNode Target
    {
      get
      {
        return myTarget;
      }
    }

    #endregion

    #region IDiagramGraphElement

    public void Dump(TextWriter writer)
    {
      // Node names span several lines, so the dumped text breaks across lines too.
      writer.WriteLine("{0} -> {1}", mySource.Name, myTarget.Name);
    }

    #endregion
  }
}
