// Stand-in for the maker's utility library (JetBrains.Util.ExceptionRenderer): renders an exception with its
// data, stack and inner exceptions as text.
using System;
using System.Collections;
using System.Text;

namespace JetBrains.Util
{
  public static class ExceptionRenderer
  {
    /// <summary>Whether the exceptions' data entries are written out, which may hold user data.</summary>
    public static bool ForceRenderSensitiveData { get; set; }

    public static RenderedException RenderException(this Exception exception, string caption = null, bool renderSensitiveData = false)
    {
      var sb = new StringBuilder();
      if (caption != null) sb.AppendLine(caption);
      for (var current = exception; current != null; current = current.InnerException)
      {
        if (current != exception) sb.AppendLine("--- Inner exception:");
        sb.Append(current.GetType().FullName).Append(": ").AppendLine(current.Message);
        if (renderSensitiveData || ForceRenderSensitiveData)
          foreach (DictionaryEntry entry in current.Data)
            sb.Append("  ").Append(entry.Key).Append(" = ").AppendLine(Convert.ToString(entry.Value));
        if (current.StackTrace != null) sb.AppendLine(current.StackTrace);
      }
      return new RenderedException(exception.Message, sb.ToString());
    }
  }

  public sealed class RenderedException
  {
    public RenderedException(string message, string fullText)
    {
      Message = message;
      FullText = fullText;
    }

    public string Message { get; }

    /// <summary>The message, type, data and stack of the exception and of each inner one.</summary>
    public string FullText { get; }

    public override string ToString() => FullText;
  }
}
