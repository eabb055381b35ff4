// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItemAcceptanceContext): the prefix typed
// so far and the ranges an item completes: the prefix's range (insert) or the whole identifier around the caret
// (replace).
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure
{
  public struct LookupItemAcceptanceContext
  {
    public LookupItemAcceptanceContext(string prefix, TextRange textRange, TextRange replaceRange)
    {
      Prefix = prefix;
      TextRange = textRange;
      ReplaceRange = replaceRange;
    }

    public string Prefix { get; }
    public TextRange TextRange { get; }
    public TextRange ReplaceRange { get; }
  }
}
