/*
 * Tests the diagram engine's grouping manager, undo history and graph difference on small
 * hand-built graphs. Node and Group give elements whose names the tests choose, LetterGrouping
 * maps each element to a group key, and Provider hands its groupings to GraphGroupingManager
 * through a FeaturePartsContainer, but only for its own GroupingId. Each grouping test builds a
 * graph with Graph, calls GroupGraph once, then reads GroupNodes, levels, immediate parents and
 * GroupingDepth. The undo test drives one UndoHelper through a fixed sequence of calls, and
 * counters on the actions show which steps ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagnostics;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.Diagramming.DiagramsAPI.Graph;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using Xunit;

namespace JetBrains.ReSharper.Features.Diagramming.Tests
{
  /// <summary>The engine's (027) logic: the grouping manager with providers found as feature parts, the undo history
  /// and graph differences.</summary>
  public class EngineTests
  {
    /// <summary>
    /// A plain graph node whose Name is fixed at construction, so tests can look nodes up by name
    /// and derive group keys from it.
    /// </summary>
    private sealed class Node : DiagramGraphNode
    {
      public Node(string name)
      {
        Name = name;
      }

      public override string Name { get; }
    }

    /// <summary>
    /// A group node with a member list; Level defaults to 0, so the Level of 1 asserted later must
    /// come from the grouping run.
    /// </summary>
    private sealed class Group : DiagramGraphNode, IDiagramGroupNode
    {
      public Group(string name)
      {
        Name = name;
      }

      public override string Name { get; }
      /// <summary>
      /// LetterGrouping appends members here the first time it sees each element.
      /// </summary>
      public ICollection<IDiagramGraphElement> NestedElements { get; } = new List<IDiagramGraphElement>();
      public int Level { get; set; }
    }

    /// <summary>Groups nodes by the first letter of their names, and groups by "*" (one group of all).</summary>
    private sealed class LetterGrouping : IGraphGrouping
    {
      /// <summary>
      /// Returns the group key for an element, or null to leave that element out of this grouping
      /// level.
      /// </summary>
      private readonly Func<IDiagramGraphElement, string> myKey;

      public LetterGrouping(Func<IDiagramGraphElement, string> key)
      {
        myKey = key;
      }

      /// <summary>
      /// Finds or creates the group for the element's key in graph.CustomElements, so all elements
      /// with one key share a single Group per graph. For example, "apple" and "avocado" both give
      /// "a" and land in one group. The Contains check stops a repeated call for the same node from
      /// adding it twice.
      /// </summary>
      public IDiagramGroupNode GetParentNode(IDiagramGraphElement node, IDiagramGraph graph)
      {
        var key = myKey(node);
        if (key == null) return null;
        if (!graph.CustomElements.TryGetValue(key, out var group))
          graph.CustomElements[key] = group = new Group(key);
        // Whatever is stored under the key is cast back, so CustomElements must only hold group
        // nodes under these keys.
        var groupNode = (IDiagramGroupNode) group;
        if (!groupNode.NestedElements.Contains(node)) groupNode.NestedElements.Add(node);
        return groupNode;
      }
    }

    /// <summary>
    /// Applicable only to the id it was built with, so the manager gets these groupings only when
    /// that id is requested.
    /// </summary>
    private sealed class Provider : IGraphGroupingProvider
    {
      private readonly GroupingId myId;
      private readonly IGraphGrouping[] myGroupings;

      public Provider(GroupingId id, params IGraphGrouping[] groupings)
      {
        myId = id;
        myGroupings = groupings;
      }

      public bool IsApplicable(GroupingId id) => id == myId;
      public ICollection<IGraphGrouping> GetGroupings() => myGroupings;
    }

    /// <summary>
    /// One shared id. AGroupingIsFoundByItsName expects FromString("Letters") to return this very
    /// instance.
    /// </summary>
    private static readonly GroupingId ourLetters = new GroupingId("Letters");

    /// <summary>
    /// Adds one Node per name, in the order given.
    /// </summary>
    private static DiagramGraphBase Graph(params string[] names)
    {
      var graph = new DiagramGraphBase();
      foreach (var name in names) graph.AddNode(new Node(name));
      return graph;
    }

    [Fact]
    public void AGroupingMakesGroupsAndAnotherGroupsThoseGroups()
    {
      // First level: every non-group element is keyed by its first letter, so "apple", "avocado"
      // and "banana" give groups "a" and "b".
      var letters = new LetterGrouping(element => element is Group ? null : element.Name.Substring(0, 1));
      // Second level: every group except "*" is keyed to "*", giving one group above "a" and "b".
      // Leaving "*" out stops the top group from being nested into itself.
      var all = new LetterGrouping(element => element is Group group && group.Name != "*" ? "*" : null);
      var manager = new GraphGroupingManager(new FeaturePartsContainer(new Provider(ourLetters, letters, all)));
      var graph = Graph("apple", "avocado", "banana");

      manager.GroupGraph(graph, ourLetters);

      // ToDictionary throws on a duplicate name, so this also checks that each key produced
      // exactly one group.
      var groups = graph.GroupNodes.ToDictionary(group => group.Name);
      Assert.Equal(new[] {"*", "a", "b"}, groups.Keys.OrderBy(name => name));
      Assert.Equal(1, groups["a"].Level);
      Assert.Equal(1, groups["*"].Level);
      // apple's immediate parent is the letter group, not the top "*" group.
      Assert.Same(groups["a"], graph.GetImmediateParent(graph.Nodes.First(node => node.Name == "apple")));
      Assert.Same(groups["*"], graph.GetImmediateParent(groups["b"]));
      // Two grouping passes, letters then "*", are expected to give a depth of 2.
      Assert.Equal(2, graph.GroupingDepth);
    }

    [Fact]
    public void WithNoApplicableProviderNothingIsGrouped()
    {
      // The key is "x" for every element, so any group that appeared would show the provider had
      // been used for a non-matching id.
      var manager = new GraphGroupingManager(new FeaturePartsContainer(new Provider(ourLetters, new LetterGrouping(element => "x"))));
      var graph = Graph("apple");

      // No provider applies to None, so the graph is expected unchanged, with depth 0.
      manager.GroupGraph(graph, ArchitectureGroupings.None);

      Assert.Empty(graph.GroupNodes);
      Assert.Equal(0, graph.GroupingDepth);
    }

    [Fact]
    public void TwoProvidersForOneGroupingAreAnError()
    {
      // Both providers apply to ourLetters. GroupGraph is expected to fail an assertion instead of
      // choosing one of them.
      var manager = new GraphGroupingManager(new FeaturePartsContainer(new Provider(ourLetters), new Provider(ourLetters)));

      Assert.Throws<AssertionException>(() => manager.GroupGraph(Graph("apple"), ourLetters));
    }

    [Fact]
    public void InvalidNodesAreNotGrouped()
    {
      var manager = new GraphGroupingManager(new FeaturePartsContainer(new Provider(ourLetters,
        new LetterGrouping(element => element is Group ? null : element.Name.Substring(0, 1)))));
      var graph = Graph("apple", "apricot");
      // "apple" is marked invalid, so only "apricot" should end up in the single "a" group.
      graph.Nodes.First().IsValid = false;

      manager.GroupGraph(graph, ourLetters);

      Assert.Equal(new[] {"apricot"}, graph.GroupNodes.Single().NestedElements.Select(element => element.Name));
    }

    [Fact]
    public void AGroupingIsFoundByItsName()
    {
      // Built-in ids are looked up by their display names and return the same instance; an unknown
      // name gives null.
      Assert.Same(ArchitectureGroupings.SolutionFolders, GroupingId.FromString("Solution Folders"));
      Assert.Same(ourLetters, GroupingId.FromString("Letters"));
      Assert.Null(GroupingId.FromString("No such grouping"));
      // Besides reference identity, a separate instance with the same name compares equal.
      Assert.Equal(new GroupingId("Letters"), ourLetters);
    }

    /// <summary>
    /// Do and Undo move Value by one each, so a counter shows the net number of times its action is
    /// applied.
    /// </summary>
    private sealed class CountingAction : IGraphAction
    {
      public int Value;
      public void Do() => Value++;
      public void Undo() => Value--;
    }

    [Fact]
    public void TheUndoHistoryUndoesAndRedoesInOrder()
    {
      var undo = new UndoHelper(Lifetime.Eternal, new ShellLocks());
      var first = new CountingAction();
      var second = new CountingAction();

      // Undo and Redo on an empty history are expected to do nothing rather than throw.
      undo.Undo();
      undo.Redo();
      // DoActionAndPush runs the action once before recording it, so both counters become 1.
      undo.DoActionAndPush(first);
      undo.DoActionAndPush(second);
      Assert.Equal(1, first.Value);
      Assert.Equal(1, second.Value);

      // Undo is last-in first-out: second is reverted before first.
      undo.Undo();
      Assert.Equal(0, second.Value);
      undo.Undo();
      Assert.Equal(0, first.Value);
      Assert.False(undo.CanUndo);

      undo.Redo();
      Assert.Equal(1, first.Value);
      Assert.True(undo.CanRedo);
      // Pushing a new action after an undo discards what could have been redone.
      undo.DoActionAndPush(new CountingAction());
      Assert.False(undo.CanRedo);

      // ClearStack empties both the undo and the redo side.
      undo.ClearStack();
      Assert.False(undo.CanUndo);
      Assert.False(undo.CanRedo);
    }

    [Fact]
    public void AGraphDifferenceIsEmptyUntilSomethingIsNewOrGone()
    {
      // A new diff is empty; adding one element makes it non-empty, and Clear empties it again.
      var diff = new GraphDiff();
      Assert.True(diff.IsEmpty());
      diff.NewElements.Add(new Node("n"));
      Assert.False(diff.IsEmpty());
      diff.Clear();
      Assert.True(diff.IsEmpty());
    }
  }
}
