/*
 * Groups diagram elements by project structure when the ProjectStructure grouping id is selected.
 * A type declared in source is placed in the group for its folder. A compiled type is placed in a
 * group for its assembly. Each folder group is in turn placed under an ancestor folder. Group
 * nodes are kept in the graph's custom elements, keyed by folder or assembly, and are reused
 * across calls. Folders that hold no diagram types are skipped, except for projects.
 */
using System.Collections.Generic;
using System.Linq;

using JetBrains.Application;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Impl;
using JetBrains.Util;


namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams
{
  [ShellFeaturePart]
  public class ProjectStructureGroupingProvider : IGraphGroupingProvider
  {
    public bool IsApplicable(GroupingId id)
    {
      return id == ArchitectureGroupings.ProjectStructure;
    }

    public ICollection<IGraphGrouping> GetGroupings()
    {
      return new IGraphGrouping[] {new ProjectStructureGrouping()};
    }
  }

  public class ProjectStructureGrouping : IGraphGrouping
  {
    /// <summary>
    /// Built on the first GetParentNode call and kept for this grouping instance, so nodes added to
    /// the graph later do not change it.
    /// </summary>
    private JetHashSet<IProjectFolder> myProjectFoldersWithTypeElements;

    public IDiagramGroupNode GetParentNode(IDiagramGraphElement node, IDiagramGraph graph)
    {
      if (myProjectFoldersWithTypeElements == null)
        FillProjectFoldersWithTypeElements(graph);

      // Source-declared types resolve to their project file, and folder groups resolve to their
      // folder. Both are grouped by folder, which is how folder groups nest.
      if (GetNodeLocation(node) is IProjectItem projectItem)
      {
        var containingFolder = GetNonIntermediateParent(projectItem);
        if (containingFolder == null)
          return null;

        var namespaceGroupNode =
          graph.CustomElements.TryGetValue(containingFolder) as IDiagramGroupNode;

        if (namespaceGroupNode == null)
        {
          namespaceGroupNode = new ProjectFolderGroupNode(containingFolder, graph);
          graph.CustomElements.Add(containingFolder, namespaceGroupNode);
          graph.AddElement(namespaceGroupNode);
        }
        else if (!graph.GroupNodes.Contains(namespaceGroupNode))
        {
          graph.AddElement(namespaceGroupNode);
        }

        namespaceGroupNode.NestedElements.Add(node);

        return namespaceGroupNode;
      }

      // Compiled types are grouped by their assembly. If the module's containing project module is
      // not an IAssembly, the node stays ungrouped.
      if (node is ITypeElementNode declaredElementNode && declaredElementNode.TypeElement is ICompiledElement)
      {
        var assembly = declaredElementNode.TypeElement.Module.ContainingProjectModule as IAssembly;
        if (assembly == null)
          return null;

        var assemblyGroupNode = graph.CustomElements.TryGetValue(assembly) as IDiagramGroupNode;
        if (assemblyGroupNode == null)
        {
          assemblyGroupNode = new AssemblyGroupNode(assembly);
          graph.CustomElements.Add(assembly,
            assemblyGroupNode);
          graph.AddElement(assemblyGroupNode);
        }
        else if (!graph.GroupNodes.Contains(assemblyGroupNode))
          graph.AddElement(assemblyGroupNode);

        assemblyGroupNode.NestedElements.Add(node);

        return assemblyGroupNode;
      }

      return null;
    }

    /// <summary>
    /// Walks up from the item's folder and stops at the first folder that holds diagram types, or
    /// at a project. Example: with types only in Proj\A\B, a type in Proj\A\B\X.cs goes to B. The
    /// group for B starts at A, which holds no types, then reaches Proj and returns it. B is
    /// therefore named "...\B" under Proj.
    /// </summary>
    private IProjectFolder GetNonIntermediateParent(IProjectItem projectItem)
    {
      var parentFolder = projectItem.ParentFolder;
      while (parentFolder != null)
      {
        if (myProjectFoldersWithTypeElements.Contains(parentFolder))
          return parentFolder;

        if (parentFolder is IProject)
          return parentFolder;

        parentFolder = parentFolder.ParentFolder;
      }
      // Reached only when the walk runs past the top without a match. The item then falls back to
      // its immediate parent folder.
      return projectItem.ParentFolder;
    }

    private void FillProjectFoldersWithTypeElements(IDiagramGraph graph)
    {
      myProjectFoldersWithTypeElements = new JetHashSet<IProjectFolder>();
      foreach (var node in graph.Nodes)
      {
        if (node is ITypeElementNode typeElementNode)
        {
          // Records the folder that directly contains each type's file. GetNonIntermediateParent
          // uses these folders as stopping points.
          if (GetNodeLocation(typeElementNode) is IProjectItem item)
            myProjectFoldersWithTypeElements.Add(item.ParentFolder);
        }
      }
    }

    private IProjectModelElement GetNodeLocation(IDiagramGraphElement node)
    {
      if (node is ITypeElementNode typeElementNode)
      {
        var typeElement = typeElementNode.TypeElement;
        if (typeElement == null)
          return null;
        // Only the first source file counts, so a type declared in several files is grouped by
        // whichever file comes first. A type with no source file gets no location.
        var psiSourceFile = typeElement.GetSourceFiles().FirstOrDefault();
        if (psiSourceFile != null)
          return psiSourceFile.ToProjectFile();
      }

      if (node is ProjectFolderGroupNode projectFolderGroupNode)
        return projectFolderGroupNode.ProjectFolder;

      return null;
    }
  }
}
