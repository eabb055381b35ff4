// Stand-in for the maker's utility library (JetBrains.Util string builder extensions): formatted lines.
using System.Text;

namespace JetBrains.Util
{
  public static class StringBuilderEx
  {
    public static StringBuilder AppendLine(this StringBuilder builder, string format, params object[] args) =>
      builder.AppendLine(string.Format(format, args));
  }
}
