// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Common.FixFactory): makes the fixes of a
// problem node; the pull tool is handed them. Plain: nothing asks one for fixes here, so it has no member.
namespace JetBrains.ReSharper.Refactorings.Common
{
  public abstract class FixFactory
  {
  }
}
