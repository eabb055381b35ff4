// Stand-in for the maker's protocol library (IPrintable and PrintEx): how a model prints itself into a
// PrettyPrinter; strings are quoted, lists print one item a line, anything else prints ToString().
using System.Collections;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Base
#else
namespace JetBrains.Rd.Base
#endif
{
  public interface IPrintable
  {
    void Print(PrettyPrinter printer);
  }

  public static class PrintableEx
  {
    public static void PrintEx<T>(this T me, PrettyPrinter printer)
    {
      object value = me;
      switch (value)
      {
        case null:
          printer.Print("<null>");
          return;
        case IPrintable printable:
          printable.Print(printer);
          return;
        case string text:
          printer.Print("\"" + text + "\"");
          return;
        case IEnumerable items:
          printer.Print("[");
          var any = false;
          using (printer.IndentCookie())
          {
            foreach (var item in items)
            {
              printer.Println();
              item.PrintEx(printer);
              any = true;
            }
          }
          if (any) printer.Println();
          printer.Print("]");
          return;
        default:
          printer.Print(value.ToString());
          return;
      }
    }

    /// <summary>The printed text, cut after <paramref name="maxLines"/> lines.</summary>
    public static string PrintToString<T>(this T me, int maxLines = int.MaxValue)
    {
      var printer = new PrettyPrinter();
      me.PrintEx(printer);
      var lines = printer.ToString().Split('\n');
      return lines.Length <= maxLines ? printer.ToString() : string.Join("\n", lines, 0, maxLines) + "\n...";
    }
  }
}
