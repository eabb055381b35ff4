/*
 * Holds the icon ids the status bar indicator uses: six progress frames for processing, success
 * and failure icons for a finished run, and an off icon that the host shows in both its ready and
 * disabled states.
 */
using JetBrains.UI.Icons;
using Dna = DORSANEX.Plugin.resources.DorsanexCore.ThemedIcons.DorsanexCoreThemedIcons;

namespace JetBrains.DORSANEX.Ide.Rider.Presentation
{
  public static class DorsanexIndicatorRoundImages
  {
    public static readonly IconId[] ourProgressAnimationImages = new[]
    {
      Dna.DorsanexProgress1.Id,
      Dna.DorsanexProgress2.Id,
      Dna.DorsanexProgress3.Id,
      Dna.DorsanexProgress4.Id,
      Dna.DorsanexProgress5.Id,
      Dna.DorsanexProgress6.Id
    };

    public static readonly IconId ourFinsihedNoErrorsImage = Dna.DorsanexSuccess.Id;
    public static readonly IconId ourFinsihedErrorsImage = Dna.DorsanexFails.Id;
    public static readonly IconId ourOffImage = Dna.DorsanexOff.Id;

    /// <summary>
    /// Equals the number of entries in the progress frame array.
    /// </summary>
    public const int PHASE_COUNT = 6;
  }
}
