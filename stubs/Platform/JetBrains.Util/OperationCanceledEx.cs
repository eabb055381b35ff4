// Stand-in for the maker's utility library (JetBrains.Util): tells a cancellation apart from a failure.
using System;
using System.Linq;

namespace JetBrains.Util
{
  public static class OperationCanceledEx
  {
    /// <summary>An OperationCanceledException, or an aggregate of only such exceptions.</summary>
    public static bool IsOperationCanceled(this Exception exception)
    {
      if (exception is OperationCanceledException) return true;
      return exception is AggregateException aggregate && aggregate.InnerExceptions.Count > 0 &&
             aggregate.Flatten().InnerExceptions.All(x => x is OperationCanceledException);
    }
  }
}
