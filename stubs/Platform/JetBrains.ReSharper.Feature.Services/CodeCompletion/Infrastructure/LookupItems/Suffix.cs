// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems.Suffix): the text typed after an
// item that completed it (such as a dot or a parenthesis).
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems
{
  public class Suffix
  {
    public static readonly Suffix Empty = new Suffix("");

    public Suffix(string text)
    {
      Text = text ?? "";
    }

    public string Text { get; }

    public override string ToString() => Text;
  }
}
