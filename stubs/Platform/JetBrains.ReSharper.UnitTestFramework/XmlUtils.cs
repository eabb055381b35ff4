// Stand-in for the IDE unit-test framework's XML helper (JetBrains.ReSharper.UnitTestFramework.Utils.XmlUtils).
using System;
using System.Xml;

namespace JetBrains.ReSharper.UnitTestFramework.Utils
{
  public static class XmlUtils
  {
    /// <summary>Sets the text of the element at a path of element names ("//A/B/C"), creating the missing ones.</summary>
    public static void SetOrUpdate(XmlDocument document, string path, string value)
    {
      XmlNode node = document;
      foreach (var name in path.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries))
      {
        var child = node.SelectSingleNode(name);
        if (child == null)
          child = node.AppendChild(document.CreateElement(name));
        node = child;
      }
      node.InnerText = value;
    }
  }
}
