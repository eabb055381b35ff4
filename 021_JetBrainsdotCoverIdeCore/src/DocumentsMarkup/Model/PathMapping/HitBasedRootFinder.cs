/*
 * Guesses a shared root directory for a set of file paths. It builds a trie of path segments that
 * counts how many paths pass through each node, then walks down the most-hit branch until that
 * branch stops covering nearly all of the paths.
 */
namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.PathMapping
{
  using System.Collections.Generic;
  using System.Linq;
  using Util;

  public static class HitBasedRootFinder
  {
    private const double DefaultBranchingCoeff = 0.98;

    public static string FindRoot(IEnumerable<string> allFiles, double branchingCoeff = DefaultBranchingCoeff)
    {
      if (allFiles == null)
      {
        return null;
      }

      var trie = new HitCountingFileTrie();

      foreach (var file in allFiles.WhereNotNull())
      {
        trie.Add(FileSystemPathParser.Normalize(file, false));
      }

      var foundNode = FindRoot(trie.Root, branchingCoeff);
      // If no node was found, or only the root, there is no shared directory, so null is returned.
      if (foundNode == null || foundNode == trie.Root)
      {
        return null;
      }

      return foundNode.GetPath();
    }

    private static HitCountingFileTrie.TrieNode FindRoot(HitCountingFileTrie.TrieNode node, double branchingCoeff)
    {
      var totalHits = node.Hits;
      while (node != null)
      {
        // The walk stops at the first node that holds less than branchingCoeff of all paths and
        // steps back to its parent. For example, with 100 paths, 99 of them under C:\src and split
        // below it 60/39, the C: and src nodes each hold 0.99 and pass. The 60-hit child holds 0.6
        // and fails, so C:\src is returned.
        if ((double)node.Hits / totalHits < branchingCoeff)
        {
          node = node.Parent;
          break;
        }

        // Follows the child with the most hits, taking the first-added child on a tie. A leaf has
        // no children and yields null, which ends the loop so that null is returned.
        node = node.Children.OrderBy(n => -n.Hits).FirstOrDefault();
      }

      return node;
    }
  }


  internal class HitCountingFileTrie
  {
    private readonly char myDelimiter = FileSystemDefinition.DirectorySeparatorChar;

    public HitCountingFileTrie()
    {
      Root = new TrieNode(null, null);
    }

    public TrieNode Root { get; private set; }

    private string[] Split(string source)
    {
      return source.Split(myDelimiter).ToArray();
    }

    public void Add(string path)
    {
      var pieces = Split(path);

      var node = Root;
      Root.Hits++;
      foreach (var piece in pieces)
      {
        // Segments match case-insensitively, so paths that differ only in case share nodes.
        var nextNode = node.Children.FirstOrDefault(n => n.Value.Equals(piece, System.StringComparison.OrdinalIgnoreCase));
        if (nextNode == null)
        {
          nextNode = new TrieNode(node, piece);
          node.Children.Add(nextNode);
        }

        nextNode.Hits++;
        node = nextNode;
      }
    }

    public class TrieNode
    {
      public TrieNode(TrieNode parent, string value)
      {
        Children = new List<TrieNode>();
        Parent = parent;
        Value = value;
      }

      public IList<TrieNode> Children { get; private set; }

      public TrieNode Parent { get; set; }

      public string Value { get; private set; }

      public int Hits { get; set; }

      public override string ToString()
      {
        return Value;
      }

      public string GetPath()
      {
        var buffer = new System.Text.StringBuilder(Value);
        var node = Parent;
        // Stops at the root, whose Value is null, so the root adds no segment to the path.
        while (node != null && node.Value != null)
        {
          buffer.Insert(0, node.Value + FileSystemDefinition.DirectorySeparatorChar);
          node = node.Parent;
        }

        return buffer.ToString();
      }
    }
  }
}
