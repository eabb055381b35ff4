// Stand-in for the IDE platform's icon images (JetBrains.Application.UI.Icons.Images.TiImageConverter): reads a
// themed image from its canonical S-expression text, where each atom is written as its length, a colon and its
// characters, and lists are in parentheses. Plain: of the drawing only the image's size is kept, as TiImage holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace JetBrains.Application.UI.Icons.Images
{
  public static class TiImageConverter
  {
    public static TiImage FromCanonicalSExpressionAsciiString(string text)
    {
      var index = 0;
      var expression = Read(text, ref index);
      var size = Find(expression, "Size") ?? throw new FormatException("The image has no size");
      var values = ((string) size[1]).Split(',').Select(v => (int) Math.Round(double.Parse(v, CultureInfo.InvariantCulture))).ToArray();
      return new TiImage(values[0], values[1]);
    }

    /// <summary>Reads a themed image from its SVG text; of the drawing only the size (width and height) is kept.</summary>
    public static TiImage FromTiSvg(string svg)
    {
      var root = System.Xml.Linq.XElement.Parse(svg);
      return new TiImage(ParseLength((string) root.Attribute("width")), ParseLength((string) root.Attribute("height")));
    }

    private static int ParseLength(string value) =>
      (int) Math.Round(double.Parse(value ?? throw new FormatException("The image has no size"), CultureInfo.InvariantCulture));

    /// <summary>An atom as a string, a list as a list of expressions.</summary>
    private static object Read(string text, ref int index)
    {
      if (text[index] == '(')
      {
        index++;
        var list = new List<object>();
        while (text[index] != ')')
          list.Add(Read(text, ref index));
        index++;
        return list;
      }

      var colon = text.IndexOf(':', index);
      var length = int.Parse(text.Substring(index, colon - index), CultureInfo.InvariantCulture);
      index = colon + 1 + length;
      return text.Substring(colon + 1, length);
    }

    /// <summary>The first list, at any depth, whose head is the atom.</summary>
    private static List<object> Find(object expression, string head)
    {
      if (!(expression is List<object> list))
        return null;
      if (list.Count > 1 && list[0] as string == head)
        return list;
      return list.Select(item => Find(item, head)).FirstOrDefault(found => found != null);
    }
  }
}
