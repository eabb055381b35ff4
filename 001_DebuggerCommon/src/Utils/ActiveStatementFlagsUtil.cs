/*
 * Extension predicates that each test one bit of ActiveStatementFlags; each is true whenever its
 * bit is set, regardless of other bits, so a value may satisfy more than one.
 */
using Debugger.Common.EnC;

namespace Debugger.Common.Utils
{
  public static class ActiveStatementFlagsUtil
  {
    public static bool IsLeafFrame(this ActiveStatementFlags flags)
    {
      return (flags & ActiveStatementFlags.IsLeafFrame) != 0;
    }

    public static bool IsNonLeafFrame(this ActiveStatementFlags flags)
    {
      return (flags & ActiveStatementFlags.IsNonLeafFrame) != 0;
    }

    public static bool IsMethodUpToDate(this ActiveStatementFlags flags)
    {
      return (flags & ActiveStatementFlags.MethodUpToDate) != 0;
    }
  }
}
