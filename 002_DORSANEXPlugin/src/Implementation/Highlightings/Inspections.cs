using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;
using JetBrains.Common.SignatureDefinitions;
using JetBrains.Common.Util;
using JetBrains.ReSharper.Feature.Services.Daemon;
using JetBrains.Util.dataStructures;

namespace DORSANEX.Plugin.Implementation.Highlightings
{
  public static class Inspections
  {
    public class Node
    {
      public string Key;
      public string Description;
      public List<Node> Children;


      public Node(string key, string description, IEnumerable<Node> children = default(IEnumerable<Node>))
      {
        Key         = key;
        Description = description;
        Children    = new List<Node>();
        if (children != null)
          Children.AddRange(children);
      }
    }

    /// <summary>
    /// Inspection tree: DORSANEX0000 is the root, DORSANEX0001 groups the memory inspections, and
    /// DORSANEX0002-0004 are the leaves that issues map to. Keys must stay unique because lookups take
    /// the first match.
    /// </summary>
    public static Node All = new Node(
      "DORSANEX0000",
      "DORSANEX issues",
      new[]
        {
          new Node(
            "DORSANEX0001",
            "Memory allocation issues",
            new[]
              {
                new Node("DORSANEX0002", "Excessive memory allocations in SOH"),
                new Node("DORSANEX0003", "Excessive memory allocations in LOH"),
                new Node("DORSANEX0004", "Closure object allocation"),
              })
        });
    
    public static IEnumerable<Node> TraverseTree([NotNull] this Node root)
    {
      return root.TraverseTree(n => n.Children);
    }

    public static Node MemoryInspectionsNode()
    {
      // Suppressing by this group key is offered as "suppress all memory allocation issues", so
      // its key must stay DORSANEX0001.
      return All.TraverseTree(n => n.Children).First(n => n.Key == "DORSANEX0001");
    }

    /// <summary>
    /// Both directions must stay one-to-one; every IssueType that reaches GetInspection needs an
    /// entry here.
    /// </summary>
    public static BidirectionalMapOnDictionary<IssueType, string> IssueTypeToKey = 
      new BidirectionalMapOnDictionary<IssueType, string>
      {
        {IssueType.Closure, "DORSANEX0004"},
        {IssueType.Loh, "DORSANEX0003"},
        {IssueType.TopSoh, "DORSANEX0002"}
      };

    /// <summary>
    /// Throws if the issue type has no key in IssueTypeToKey or the key is not in the tree.
    /// </summary>
    public static Node GetInspection(IssueType issueType)
    {
      return TraverseTree(All).First(n => n.Key == IssueTypeToKey.GetRightByLeft(issueType));
    }
  }
}
