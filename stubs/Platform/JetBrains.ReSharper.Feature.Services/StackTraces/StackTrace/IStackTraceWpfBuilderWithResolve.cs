// Stand-in for the IDE's stack trace explorer
// (JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace.IStackTraceWpfBuilderWithResolve): a stack trace
// rendered for WPF with its links resolved.
using System.Collections.Generic;
using JetBrains.Util.StackTraceParser;

namespace JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace
{
  public interface IStackTraceWpfBuilderWithResolve : IStackTraceVisitor
  {
    /// <summary>The rendered lines.</summary>
    IList<string> Lines { get; }
  }
}
