// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.SeldomInterruptChecker): a checker a
// sorting may be given; the lookup gives none. Plain: it has no members.
namespace JetBrains.Application.Threading
{
  public class SeldomInterruptChecker
  {
  }
}
