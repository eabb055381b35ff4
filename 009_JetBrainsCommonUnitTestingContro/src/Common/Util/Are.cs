/*
 * Null checks over any number of values: whether at least one is null, or whether none is.
 */
using System.Linq;

namespace JetBrains.Common.Util
{
  public static class Are
  {
    public static bool AnyNull(params object[] values) => values.Any(value => value == null);

    public static bool AllNotNull(params object[] values) => values.All(value => value != null);
  }
}
