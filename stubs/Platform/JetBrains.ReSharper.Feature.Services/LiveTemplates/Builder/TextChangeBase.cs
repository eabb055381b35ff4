// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder.TextChangeBase): a
// change of a template's text (a piece made a field); changes apply to the original text together, last offset first.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder
{
  public abstract class TextChangeBase
  {
    protected TextChangeBase(TextRange range)
    {
      Range = range;
    }

    public TextRange Range { get; }

    protected abstract string NewText { get; }

    public static string Apply(string text, IEnumerable<TextChangeBase> changes)
    {
      var builder = new StringBuilder(text);
      foreach (var change in changes.OrderByDescending(change => change.Range.StartOffset))
        builder.Remove(change.Range.StartOffset, change.Range.Length).Insert(change.Range.StartOffset, change.NewText);
      return builder.ToString();
    }
  }
}
