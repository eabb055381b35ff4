// Stand-in for the maker's utility library (the kinds of nodes of JetBrains.Util.StackTraceParser's tree).
namespace JetBrains.Util.StackTraceParser
{
  public enum StackTraceNodeKind
  {
    Root,
    Text,
    Frame,
    Method,
    File,
    Line
  }
}
