/*
 * Prints NRefactory syntax nodes as C# text. It uses one shared Mono-style formatting options
 * instance unless the caller passes its own.
 */
using ICSharpCode.NRefactory.CSharp;

namespace Mono.Debugging.Utils
{
  public static class NRefactoryAstNodeUtil
  {
    public static readonly CSharpFormattingOptions DefaultOptions = FormattingOptionsFactory.CreateMono();

    public static string ToCSharpFormat(this AstNode node)
    {
      return node.ToString(DefaultOptions);
    }

    public static string ToCSharpFormat(
      this AstNode node,
      CSharpFormattingOptions formattingOptions)
    {
      return node.ToString(formattingOptions);
    }
  }
}
