using System.Linq;
using JetBrains.Annotations;

namespace Mono.Debugging.Win32
{
  public static class ArrayValueUtil
  {
    /// <summary>"[1, 2]" for the indices 1 and 2.</summary>
    [NotNull]
    public static string IndicesToPresentationString([NotNull] int[] indices) => "[" + string.Join(", ", indices) + "]";

    /// <summary>The indices of "[1, 2]" or "1,2".</summary>
    [NotNull]
    public static int[] StringToIndices([NotNull] string text) =>
      text.Trim().TrimStart('[').TrimEnd(']').Split(',').Select(x => int.Parse(x.Trim())).ToArray();
  }
}
