/*
 * Groups a diagram graph with the one grouping provider, if any, that applies to a grouping id. It
 * then records each nested element's group node in the graph's hierarchy map. Each grouping runs
 * in turn on the current top-level nodes and climbs parent by parent until no parents remain. Its
 * final top level becomes the input to the next grouping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Extensibility;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Util;

namespace JetBrains.Diagramming.DiagramsAPI.GraphGrouping {
  [ShellComponent]
  public class GraphGroupingManager {
    private readonly IFeaturePartsContainer myShellFeatureParts;

    public GraphGroupingManager(IFeaturePartsContainer shellFeatureParts) {
      myShellFeatureParts = shellFeatureParts;
    }

    public void GroupGraph(IDiagramGraph graph, GroupingId id) {
      // Overridden providers are filtered out first, so only the remaining ones count toward the
      // limit of one.
      var applicableProviders = myShellFeatureParts.GetFeatureParts<IGraphGroupingProvider>(provider => provider.IsApplicable(id)).ToList().FilterOverriddenComponents().ToList();
      Assertion.Assert(applicableProviders.Count <= 1, "more than one applicable graph grouping providers");
      var groupingProvider = applicableProviders.FirstOrDefault();
      if (groupingProvider != null) {
        var groupings = groupingProvider.GetGroupings();
        var nodes = graph.Nodes.Where(node => node.IsValid);
        var toplevelNodes = new List<IDiagramGraphElement>(nodes);
        foreach (var grouping in groupings) {
          var newToplevelNodes = GroupToplevelNodes(toplevelNodes, grouping, graph, 1);
          toplevelNodes = newToplevelNodes.ToList();
        }
      }
      // The hierarchy map is filled even when no provider applied, from the group nodes the graph
      // already holds. Entries are set per nested element, and other entries are left as they are.
      if (graph is DiagramGraphBase basegraph) {
        BuildHierarchyMap(basegraph);
      }
    }
    private void BuildHierarchyMap(DiagramGraphBase graph) {
      foreach (var diagramGroupNode in graph.GroupNodes) {
        if (diagramGroupNode is { } groupNode) {
          foreach (var nestedElement in groupNode.NestedElements) {
            graph.HierarchyMap[nestedElement] = groupNode;
          }
        }
      }
    }

    /// <summary>
    /// Each call sets the current level on every parent found, then recurses on those parents with
    /// the level plus one. For example, nodes with parent P, whose parent is Q: P gets level 1, Q
    /// gets level 2, GroupingDepth ends at 3, and {Q} is returned. If any node has a parent, nodes
    /// without one are left out of the result.
    /// </summary>
    private ICollection<IDiagramGraphElement> GroupToplevelNodes(ICollection<IDiagramGraphElement> toplevelNodes, IGraphGrouping graphGrouping, IDiagramGraph graph, int level) {

      var newgroupNodes = new JetHashSet<IDiagramGraphElement>();
      foreach (var node in toplevelNodes) {
        if (graphGrouping.GetParentNode(node, graph) is { } parentNode) {
          parentNode.Level = level;
          newgroupNodes.Add(parentNode);
        }
      }

      if (newgroupNodes.IsEmpty()) {
        return toplevelNodes;
      }

      level++;
      graph.GroupingDepth = level;

      return GroupToplevelNodes(newgroupNodes, graphGrouping, graph, level);

    }

  }
  public class GroupingId : ConvertableEnumPattern<GroupingId> {
    public GroupingId([NotNull] string name) : base(name) {
    }
  }
}
