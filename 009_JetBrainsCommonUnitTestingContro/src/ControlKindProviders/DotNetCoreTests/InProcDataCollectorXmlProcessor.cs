/*
 * Adds an in-process data collector entry to a test run settings XML document and returns the new
 * XML text. Missing parent elements are created along the way, and per-test data collection is
 * switched on.
 */
using System;
using System.Linq;
using System.Xml;
using JetBrains.ReSharper.UnitTestFramework.Utils;
using JetBrains.Util;

namespace JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.DotNetCoreTests
{
  public static class InProcDataCollectorXmlProcessor
  {
    public static string AddDataCollector(string runSettings, string aqn, FileSystemPath codebase)
    {
      var xDocument = new XmlDocument();
      // With no resolver, no external entities or DTDs are fetched while parsing.
      xDocument.XmlResolver = null;
      // Empty or whitespace settings start from an empty document, and the root RunSettings
      // element is then created below.
      if (!string.IsNullOrWhiteSpace(runSettings))
      {
        xDocument.LoadXml(runSettings);
      }

      var inProcDataCollectorsNode = GetOrCreateNode(xDocument, xDocument, "RunSettings/InProcDataCollectionRunSettings/InProcDataCollectors");
      var inProcDataCollectorNode = xDocument.CreateElement("InProcDataCollector");
      // A new collector element is appended on each call, next to any collectors already present.
      inProcDataCollectorsNode.AppendChild(inProcDataCollectorNode);

      SetAttribute(xDocument, inProcDataCollectorNode, "friendlyName", "JetBrainsProfiler");
      SetAttribute(xDocument, inProcDataCollectorNode, "uri", "InProcDataCollector://JetBrains/JetBrainsProfiler/1.0");
      SetAttribute(xDocument, inProcDataCollectorNode, "assemblyQualifiedName", aqn);
      SetAttribute(xDocument, inProcDataCollectorNode, "codebase", codebase.FullPath);

      // This only ensures an empty Configuration child exists under the new collector.
      GetOrCreateNode(xDocument, inProcDataCollectorNode, "Configuration");

      XmlUtils.SetOrUpdate(xDocument, "//RunSettings/RunConfiguration/CollectDataForEachTestSeparately", "true");

      return xDocument.OuterXml;
    }

    private static void SetAttribute(XmlDocument document, XmlElement element, string attributeName, string attributeValue)
    {
      var attribute = document.CreateAttribute(attributeName);
      attribute.Value = attributeValue;
      element.Attributes.Append(attribute);
    }

    /// <summary>
    /// Walks the path one element name at a time from node, reusing the first matching child or
    /// appending a new one. For "A/B" on a node that has A but no B, A is reused and B is created
    /// inside it. Empty segments, as in "A//B", are skipped.
    /// </summary>
    private static XmlNode GetOrCreateNode(XmlDocument document, XmlNode node, string path)
    {
      foreach (var name in path.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()))
      {
        var childNode = node.SelectSingleNode(name);
        if (childNode == null)
        {
          childNode = document.CreateElement(name);
          node.AppendChild(childNode);
        }

        node = childNode;
      }

      return node;
    }
  }
}
