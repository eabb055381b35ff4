// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder: a change that
// puts a text in place of a range).
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder
{
  public class ReplaceTextChange : TextChangeBase
  {
    private readonly string myNewText;

    public ReplaceTextChange(TextRange range, string newText) : base(range)
    {
      myNewText = newText;
    }

    protected override string NewText => myNewText;
  }
}
