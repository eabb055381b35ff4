// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.InvertBool.InvertBoolModel): the
// automation of the invert-bool page. Plain: it keeps what it is given.
namespace JetBrains.ReSharper.Refactorings.InvertBool
{
  public class InvertBoolModel
  {
  }
}
