/*
 * Start and end line and column of a span in a document.
 */
namespace DORSANEX.Plugin.Model
{
  public struct DocumentPosition
  {
    public int StartLine;
    public int StartColumn;
    public int EndLine;
    public int EndColumn;
  }
}
