using JetBrains.Annotations;
using JetBrains.Application.UI.Controls.BulbMenu.Anchors;
using JetBrains.ReSharper.Feature.Services.Intentions;

namespace DORSANEX.Plugin.Implementation.Highlightings
{
  public static class DorsanexQuickFixAnchors
  {
    /// <summary>
    /// Invisible anchor under the standard quick-fix anchor, so DORSANEX actions group in one place in
    /// the bulb menu.
    /// </summary>
    [NotNull] public static readonly InvisibleAnchor RootAnchor = new InvisibleAnchor(IntentionsAnchors.QuickFixesAnchor);
  }
}
