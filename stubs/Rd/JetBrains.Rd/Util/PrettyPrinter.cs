// Stand-in for the maker's protocol library (PrettyPrinter): builds indented text of a model; the single-line
// form folds line breaks into spaces.
using System;
using System.Text;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Util
#else
namespace JetBrains.Rd.Util
#endif
{
  public class PrettyPrinter
  {
    private readonly StringBuilder myBuilder = new StringBuilder();
    private bool myAtLineStart = true;
    private int myIndent;

    private const int Step = 2;

    public void Print(string text)
    {
      if (myAtLineStart && text.Length > 0)
      {
        AppendIndent(myBuilder, myIndent);
        myAtLineStart = false;
      }
      myBuilder.Append(text);
    }

    public void Println(string text = "")
    {
      Print(text);
      AppendNewLine(myBuilder);
      myAtLineStart = true;
    }

    public IDisposable IndentCookie()
    {
      myIndent += Step;
      return new Cookie(() => myIndent -= Step);
    }

    protected virtual void AppendIndent(StringBuilder builder, int indent) => builder.Append(' ', indent);
    protected virtual void AppendNewLine(StringBuilder builder) => builder.Append('\n');

    public override string ToString() => myBuilder.ToString();

    private sealed class Cookie : IDisposable
    {
      private Action myAction;
      public Cookie(Action action) => myAction = action;

      public void Dispose()
      {
        myAction?.Invoke();
        myAction = null;
      }
    }
  }

  public class SingleLinePrettyPrinter : PrettyPrinter
  {
    protected override void AppendIndent(StringBuilder builder, int indent)
    {
    }

    protected override void AppendNewLine(StringBuilder builder) => builder.Append(' ');
  }
}
