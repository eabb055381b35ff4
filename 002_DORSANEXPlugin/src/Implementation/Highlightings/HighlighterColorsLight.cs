/*
 * Hex color used for issue frames under a light theme.
 */
namespace DORSANEX.Plugin.Implementation.Highlightings
{
  public static class HighlighterColorsLight
  {
    public const string IssueFrame = "#FFE7D6";
  }
}
