using System;

namespace DORSANEX.Plugin.Model
{
  public static class IssueTypeEx
  {
    /// <summary>
    /// The name of the issue type as menus and tool windows show it.
    /// </summary>
    public static string Present(this IssueType issueType)
    {
      switch (issueType)
      {
        case IssueType.Closure:
          return "Closure Allocations";
        case IssueType.Loh:
          return "Large Object Heap Allocations";
        case IssueType.TopSoh:
          return "Small Object Heap Allocations";
        default:
          throw new ArgumentOutOfRangeException(nameof(issueType), issueType, null);
      }
    }
  }
}
