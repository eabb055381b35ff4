using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;

namespace Debugger.Common.CallStacks
{
  /// <summary>
  /// Where a frame stands in its source: the method's name, the document's symbol URL and the span.
  /// </summary>
  public class SourceLocation
  {
    public SourceLocation([CanBeNull] string methodName, [CanBeNull] IManagedSymbolUrl symbolUrl, int line, int column, int endLine, int endColumn)
    {
      MethodName = methodName;
      SymbolUrl = symbolUrl;
      Line = line;
      Column = column;
      EndLine = endLine;
      EndColumn = endColumn;
    }

    [CanBeNull] public string MethodName { get; }
    [CanBeNull] public IManagedSymbolUrl SymbolUrl { get; }
    public int Line { get; }
    public int Column { get; }
    public int EndLine { get; }
    public int EndColumn { get; }

    public override string ToString() => $"{MethodName} at {SymbolUrl}:{Line},{Column}";
  }
}
