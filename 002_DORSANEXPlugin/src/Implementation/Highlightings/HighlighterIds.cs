/*
 * Builds highlighter id strings by appending a suffix to one shared base name.
 */
using JetBrains.DocumentModel;
using JetBrains.ReSharper.Feature.Services.Daemon;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.TextControl.DocumentMarkup.Adornments;

namespace DORSANEX.Plugin.Implementation.Highlightings
{
  public static class HighlighterIds
  {
    private const string BaseCodeHighlighterId = "Runtime Performance Code Highlighter";
    
    /// <summary>
    /// The compile-time concatenation gives "Runtime Performance Code Highlighter (Issue frame)";
    /// changing the base changes this id too.
    /// </summary>
    public const string IssueFrame =  BaseCodeHighlighterId + " (Issue frame)";
  }
}
