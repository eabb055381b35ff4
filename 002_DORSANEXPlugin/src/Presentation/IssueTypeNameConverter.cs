using System.Text;

namespace DORSANEX.Plugin.Presentation
{
  /// <summary>
  /// Turns a type name as the runtime reports it into the C# form: "N.List`1[N.Item+Part][]" becomes
  /// "N.List&lt;N.Item.Part&gt;[]", or "List&lt;Item.Part&gt;[]" without namespaces.
  /// </summary>
  public static class IssueTypeNameConverter
  {
    public static string Convert(string typeFqn, bool showNamespaces = false)
    {
      if (string.IsNullOrEmpty(typeFqn))
        return typeFqn;

      var result = new StringBuilder();
      var index = 0;
      AppendType(typeFqn, ref index, showNamespaces, result);
      // Anything the parser did not take is kept as it is.
      result.Append(typeFqn, index, typeFqn.Length - index);
      return result.ToString();
    }

    private static void AppendType(string text, ref int index, bool showNamespaces, StringBuilder result)
    {
      var nameStart = index;
      while (index < text.Length && text[index] != '[' && text[index] != ']' && text[index] != ',')
        index++;
      var name = text.Substring(nameStart, index - nameStart).Trim();

      var arityStart = name.IndexOf('`');
      if (arityStart >= 0)
      {
        var arityEnd = arityStart + 1;
        while (arityEnd < name.Length && char.IsDigit(name[arityEnd]))
          arityEnd++;
        name = name.Remove(arityStart, arityEnd - arityStart);
      }

      if (!showNamespaces)
      {
        var nestedStart = name.IndexOf('+');
        var namespaceEnd = name.LastIndexOf('.', nestedStart < 0 ? name.Length - 1 : nestedStart);
        name = name.Substring(namespaceEnd + 1);
      }

      result.Append(name.Replace('+', '.'));

      // Generic arguments: a bracket that is not an array suffix.
      if (index < text.Length && text[index] == '[' && index + 1 < text.Length && text[index + 1] != ']' && text[index + 1] != ',')
      {
        index++;
        result.Append('<');
        while (true)
        {
          var bracketed = index < text.Length && text[index] == '[';
          if (bracketed)
            index++;
          AppendType(text, ref index, showNamespaces, result);
          if (bracketed)
          {
            // An assembly-qualified argument: skip up to its closing bracket.
            while (index < text.Length && text[index] != ']')
              index++;
            index++;
          }

          if (index < text.Length && text[index] == ',')
          {
            index++;
            result.Append(", ");
            continue;
          }

          break;
        }

        if (index < text.Length && text[index] == ']')
          index++;
        result.Append('>');
      }

      // Array suffixes: [] or [,,].
      while (index < text.Length && text[index] == '[')
      {
        var end = index + 1;
        while (end < text.Length && text[end] == ',')
          end++;
        if (end >= text.Length || text[end] != ']')
          break;
        result.Append(text, index, end - index + 1);
        index = end + 1;
      }
    }
  }
}
