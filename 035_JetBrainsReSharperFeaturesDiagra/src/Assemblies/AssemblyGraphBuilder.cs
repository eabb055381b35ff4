/*
 * Builds an assembly dependency graph by walking references breadth-first from the given
 * assemblies. Each dequeued assembly gets a node, its metadata is read from the first existing
 * file on disk, and an edge is added to every assembly it references. Resolved targets are queued
 * for their own visit. Resolved and unresolved assemblies live in separate name-keyed maps, so one
 * name can have a node of each kind. All work happens in the private constructor, which Build
 * calls before returning the filled graph.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.Util;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.ProjectModel.Assemblies.AssemblyToAssemblyResolvers;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Assemblies
{
  public class AssemblyGraphBuilder
  {
    #region Data

    private readonly AssemblyDependenciesGraph myGraph = new AssemblyDependenciesGraph();
    private readonly Queue<IAssembly> myAssemblyQueue;
    private readonly Dictionary<AssemblyNameInfo, AssemblyGraphNode> myResolvedAssemblyToNode =
      new Dictionary<AssemblyNameInfo, AssemblyGraphNode>();
    private readonly Dictionary<AssemblyNameInfo, AssemblyGraphNode> myUnresolvedAssemblyToNode =
      new Dictionary<AssemblyNameInfo, AssemblyGraphNode>();
    private readonly AssemblyToAssemblyReferencesResolveManager myAssemblyToAssemblyReferencesResolveManager;

    #endregion

    #region Methods

    private AssemblyGraphBuilder(IEnumerable<IAssembly> assemblies, IProgressIndicator pi,
      AssemblyToAssemblyReferencesResolveManager assemblyToAssemblyReferencesResolveManager)
    {
      myAssemblyToAssemblyReferencesResolveManager = assemblyToAssemblyReferencesResolveManager;
      myAssemblyQueue = new Queue<IAssembly>(assemblies);
      // Assemblies are skipped by name once processed, so cycles and assemblies queued several
      // times are walked only once.
      var visited = new HashSet<AssemblyNameInfo>();
      while (myAssemblyQueue.Count > 0)
      {
        var assembly = myAssemblyQueue.Dequeue();
        if (visited.Contains(assembly.AssemblyName))
          continue;

        visited.Add(assembly.AssemblyName);
        ProcessAssemblyReferences(assembly);
      }
    }

    private void ProcessAssemblyReferences(IAssembly assembly)
    {
      // The node is created even when no file or metadata is found below, so such an assembly
      // appears without outgoing edges.
      var assemblyNode = AddResolvedNode(assembly);
      var files = assembly.GetFiles();
      // Picks the first file whose location is non-empty and exists. Resetting to null after each
      // miss leaves null when no file qualifies.
      FileSystemPath fsp = null;
      foreach (var file in files)
      {
        fsp = file.Location;
        if (!fsp.IsEmpty && fsp.ExistsFile)
          break;
        fsp = null;
      }
      if(fsp == null)
        return;
      using (var loader = new MetadataLoader(myAssemblyToAssemblyReferencesResolveManager.CreateMetadataAssemblyResolver(fsp)))
      {
        var metadataAssembly = loader.TryLoadFrom(fsp, JetFunc<AssemblyNameInfo>.True);
        if (null == metadataAssembly || null == metadataAssembly.Internals)
          return;

        // Names listed in the metadata manifest. Those the project model also reports are removed
        // below, and the leftovers become unresolved nodes.
        var initialReferences = new HashSet<AssemblyNameInfo>();
        foreach (AssemblyReference manifestAssemblyReference in metadataAssembly.Internals.ReferencedAssemblies)
          initialReferences.Add(manifestAssemblyReference.AssemblyName);

        var referencedAssemblies = assembly.GetAssemblyReferences(UniversalModuleReferenceContext.Instance);

        foreach (var assemblyReference in referencedAssemblies)
        {
          if (initialReferences.Contains(assemblyReference.ReferenceTarget.AssemblyName))
            initialReferences.Remove(assemblyReference.ReferenceTarget.AssemblyName);

          AssemblyGraphNode nextAssemblyNode;
          var resolvedAssembly = assemblyReference.GetModuleToAssemblyResolveResult();
          // A reference the project model cannot resolve still gets an edge, to an unresolved node
          // keyed by the target name.
          if (resolvedAssembly != null)
          {
            nextAssemblyNode = AddResolvedNode(resolvedAssembly);
            myAssemblyQueue.Enqueue(resolvedAssembly);
          }
          else
          {
            nextAssemblyNode = AddUnresolvedNode(assemblyReference.ReferenceTarget.AssemblyName);
          }
          myGraph.AddEdge(new AssemblyGraphEdge(assemblyNode, nextAssemblyNode));
        }


        // Example: the manifest lists B and C, but the project model only reports B, and B
        // resolves. The result is a resolved node B queued for a visit, an unresolved node C, and
        // edges from this assembly to both.
        foreach (var assemblyNameInfo in initialReferences)
        {
          var unresolvedNode = AddUnresolvedNode(assemblyNameInfo);

          myGraph.AddEdge(new AssemblyGraphEdge(assemblyNode, unresolvedNode));
        }
      }
    }

    /// <summary>
    /// Returns the existing node for this name or creates and adds one, so repeated references
    /// share a single node.
    /// </summary>
    private AssemblyGraphNode AddResolvedNode(IAssembly assembly)
    {
      var assemblyNameInfo = assembly.AssemblyName;
      AssemblyGraphNode node;
      if (myResolvedAssemblyToNode.TryGetValue(assemblyNameInfo, out node))
        return node;

      node = new AssemblyGraphNode(assemblyNameInfo, false);
      myResolvedAssemblyToNode.Add(assemblyNameInfo, node);
      myGraph.AddNode(node);
      return node;
    }

    private AssemblyGraphNode AddUnresolvedNode(AssemblyNameInfo assemblyNameInfo)
    {
      AssemblyGraphNode node;
      if (myUnresolvedAssemblyToNode.TryGetValue(assemblyNameInfo, out node))
        return node;

      node = new AssemblyGraphNode(assemblyNameInfo, true);
      myUnresolvedAssemblyToNode.Add(assemblyNameInfo, node);
      myGraph.AddNode(node);
      return node;
    }


    #endregion

    #region Instance

    public static AssemblyDependenciesGraph Build(IEnumerable<IAssembly> assemblies, IProgressIndicator pi,
      AssemblyToAssemblyReferencesResolveManager assemblyToAssemblyReferencesResolveManager)
    {
      var builder = new AssemblyGraphBuilder(assemblies, pi, assemblyToAssemblyReferencesResolveManager);
      return builder.myGraph;
    }

    #endregion
  }
}
