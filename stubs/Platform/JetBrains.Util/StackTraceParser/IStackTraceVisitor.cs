// Stand-in for the maker's utility library (JetBrains.Util.StackTraceParser: a visitor of a parsed stack trace).
namespace JetBrains.Util.StackTraceParser
{
  public interface IStackTraceVisitor
  {
    void VisitNode(StackTraceNode node);
  }
}
