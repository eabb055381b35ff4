/*
 * Saves an architecture graph to an XML file and rebuilds one from a parsed document. WriteToXml
 * writes the project nodes first, then only those edges whose ends are both written project nodes.
 * ReadGraphFromXml reads every Node element before any Edge or Path, so every end can be looked up
 * by id. Malformed input raises FormatException from the root check, the attribute reader and the
 * end lookup. Enum.Parse and int.Parse throw their own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.Application;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading
{
  /// <summary>
  /// The XML form of an architecture graph: its project nodes by persistent id and name, its
  /// reference edges by persistent id, ends, type and weight, and its path edges by ends.
  /// <code>
  /// &lt;ArchitectureGraph&gt;
  ///   &lt;Node Id="..." Name="..." /&gt;
  ///   &lt;Edge Id="..." Source="..." Target="..." Type="PROJECT_DEPENDENCY" Weight="0" /&gt;
  ///   &lt;Path Source="..." Target="..." /&gt;
  /// &lt;/ArchitectureGraph&gt;
  /// </code>
  /// Nodes of other kinds are not written.
  /// </summary>
  [ShellComponent]
  public class GraphPersistence : IGraphPersistence
  {
    private const string RootElement = "ArchitectureGraph";

    public void WriteToXml(FileSystemPath path, IArchitecturePersistentGraph graph)
    {
      var document = new XmlDocument();
      var root = document.AppendChild(document.CreateElement(RootElement));
      // Kept as a list because the edge loop tests each end against it, dropping edges that touch
      // nodes of other kinds.
      var nodes = graph.Nodes.OfType<IArchitectureProjectNode>().ToList();
      foreach (var node in nodes)
        Append(root, "Node", "Id", node.SolutionIdentifier, "Name", node.Name);

      foreach (var edge in graph.Edges)
      {
        var source = edge.Source as IArchitectureProjectNode;
        var target = edge.Target as IArchitectureProjectNode;
        if (source == null || target == null || !nodes.Contains(source) || !nodes.Contains(target))
          continue;
        // A reference edge keeps its type name and weight as text; an edge that is neither a
        // reference nor a path is not written.
        if (edge is IArchitectureModuleToModuleReference reference)
          Append(root, "Edge", "Id", reference.SolutionIdentifier, "Source", source.SolutionIdentifier, "Target", target.SolutionIdentifier,
            "Type", reference.Type.ToString(), "Weight", reference.Weight.ToString());
        else if (edge is ModulesPathEdge)
          Append(root, "Path", "Source", source.SolutionIdentifier, "Target", target.SolutionIdentifier);
      }

      // Overwrites any file already at the path.
      document.Save(path.FullPath);
    }

    public IArchitecturePersistentGraph ReadGraphFromXml(XmlDocument document)
    {
      var root = document.DocumentElement;
      if (root == null || root.Name != RootElement)
        throw new FormatException("Not an architecture graph: the root element is not " + RootElement);

      var graph = new ArchitecturePersistentGraph();
      var nodes = new Dictionary<string, IDiagramGraphNode>();
      // Only direct children of the root are read; elements with other names are ignored.
      foreach (var element in root.ChildNodes.OfType<XmlElement>().Where(element => element.Name == "Node"))
      {
        var node = new ArchitectureProjectNode(Attribute(element, "Id"), Attribute(element, "Name"));
        // A repeated Id makes Dictionary.Add throw ArgumentException, not FormatException.
        nodes.Add(node.SolutionIdentifier, node);
        graph.AddNode(node);
      }

      foreach (var element in root.ChildNodes.OfType<XmlElement>().Where(element => element.Name == "Edge" || element.Name == "Path"))
      {
        var source = Node(nodes, element, "Source");
        var target = Node(nodes, element, "Target");
        // A path carries only its ends, but both ends must still resolve, or Node throws.
        if (element.Name == "Path")
        {
          graph.AddEdge(new ModulesPathEdge(source, target));
          continue;
        }

        // The name must match a DependencyType member exactly, since this Enum.Parse overload is
        // case-sensitive; e.g. "PROJECT_DEPENDENCY".
        var type = (DependencyType) Enum.Parse(typeof(DependencyType), Attribute(element, "Type"));
        // The weight is parsed with the current culture, the same culture that int.ToString used
        // when writing it.
        var edge = new ArchitectureModuleReference(Attribute(element, "Id"), source, target, type)
        {
          Weight = int.Parse(Attribute(element, "Weight"))
        };
        graph.AddEdge(edge);
      }

      return graph;
    }

    private static IDiagramGraphNode Node(Dictionary<string, IDiagramGraphNode> nodes, XmlElement element, string end)
    {
      IDiagramGraphNode node;
      if (!nodes.TryGetValue(Attribute(element, end), out node))
        throw new FormatException(string.Format("The {0} of an {1} element is no node of the graph", end, element.Name));
      return node;
    }

    private static void Append(XmlNode parent, string name, params string[] attributes)
    {
      var element = parent.OwnerDocument.CreateElement(name);
      // Attributes come as name and value pairs; e.g. ("Id", "a", "Name", "b") sets Id to a and
      // Name to b. An odd count throws IndexOutOfRangeException on the last name.
      for (var i = 0; i < attributes.Length; i += 2)
        element.SetAttribute(attributes[i], attributes[i + 1]);
      parent.AppendChild(element);
    }

    private static string Attribute(XmlElement element, string name)
    {
      // GetAttributeNode tells a missing attribute from an empty one: only a missing attribute
      // throws, and an empty value is returned as is.
      var attribute = element.GetAttributeNode(name);
      if (attribute == null)
        throw new FormatException(string.Format("The {0} element has no {1} attribute", element.Name, name));
      return attribute.Value;
    }
  }
}
