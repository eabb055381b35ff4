using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JetBrains.DotTrace.Dal.Timeline.NewMetadata.Parser.Symbols
{
  /// <summary>
  /// A node of a parsed method signature. Its text is the text of its children, or its character for a
  /// single-character symbol.
  /// </summary>
  public abstract class Symbol
  {
    protected Symbol(IEnumerable<Symbol> children)
    {
      Children = children?.ToList();
    }

    /// <summary>
    /// Null for a single-character symbol.
    /// </summary>
    public List<Symbol> Children { get; }

    public override string ToString()
    {
      var text = new StringBuilder();
      foreach (var child in Children)
        text.Append(child);
      return text.ToString();
    }
  }

  /// <summary>
  /// A character other than a digit.
  /// </summary>
  public class Alpha : Symbol
  {
    private readonly char myChar;

    public Alpha(char c) : base(null)
    {
      myChar = c;
    }

    public override string ToString() => myChar.ToString();
  }

  public class Digit : Symbol
  {
    private readonly char myChar;

    public Digit(char c) : base(null)
    {
      myChar = c;
    }

    public override string ToString() => myChar.ToString();
  }

  /// <summary>
  /// A run of letters, digits and the characters names are made of.
  /// </summary>
  public class Identifier : Symbol
  {
    private Identifier(IEnumerable<Symbol> children) : base(children)
    {
    }

    /// <summary>
    /// Makes an identifier of the characters and adds it to the symbols produced so far.
    /// </summary>
    public static Identifier Produce(Symbol[] children, ref IEnumerable<Symbol> producedSymbols)
    {
      var identifier = new Identifier(children);
      producedSymbols = (producedSymbols ?? Enumerable.Empty<Symbol>()).Concat(new Symbol[] {identifier});
      return identifier;
    }

    public static bool IsIdentifierChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '`' || c == '$' || c == '#' || c == '<' || c == '>';
  }

  /// <summary>
  /// A method signature as the runtime's events give it, e.g. "instance void  (class System.String,int32)":
  /// identifiers, and the other characters between them.
  /// </summary>
  public class EtwSignature : Symbol
  {
    private EtwSignature(IEnumerable<Symbol> children) : base(children)
    {
    }

    public static EtwSignature Parse(string signature)
    {
      var symbols = new List<Symbol>();
      IEnumerable<Symbol> produced = null;
      var identifierChars = new List<Symbol>();
      foreach (var c in signature + " ")
      {
        if (Identifier.IsIdentifierChar(c))
        {
          identifierChars.Add(char.IsDigit(c) ? (Symbol) new Digit(c) : new Alpha(c));
          continue;
        }

        if (identifierChars.Count > 0)
        {
          symbols.Add(Identifier.Produce(identifierChars.ToArray(), ref produced));
          identifierChars.Clear();
        }

        symbols.Add(new Alpha(c));
      }

      // The space added to end the last identifier is not part of the signature.
      symbols.RemoveAt(symbols.Count - 1);
      return new EtwSignature(symbols);
    }

    /// <summary>
    /// The parameter types, as written between the outer parentheses and separated by commas outside
    /// brackets.
    /// </summary>
    public IReadOnlyList<string> GetParameterTypes()
    {
      var text = ToString();
      var start = text.IndexOf('(');
      var end = text.LastIndexOf(')');
      var result = new List<string>();
      if (start < 0 || end <= start)
        return result;

      var depth = 0;
      var current = new StringBuilder();
      foreach (var c in text.Substring(start + 1, end - start - 1))
      {
        if (c == '<' || c == '[' || c == '(')
          depth++;
        else if (c == '>' || c == ']' || c == ')')
          depth--;
        if (c == ',' && depth == 0)
        {
          result.Add(current.ToString().Trim());
          current.Clear();
          continue;
        }

        current.Append(c);
      }

      if (current.ToString().Trim().Length > 0 || result.Count > 0)
        result.Add(current.ToString().Trim());
      return result;
    }
  }
}
