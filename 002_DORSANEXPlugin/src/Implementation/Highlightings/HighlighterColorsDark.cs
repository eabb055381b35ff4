/*
 * Hex color used for issue frames under a dark theme.
 */
namespace DORSANEX.Plugin.Implementation.Highlightings
{
  public static class HighlighterColorsDark
  {
    public const string IssueFrame = "#5B4739";
  }
}
