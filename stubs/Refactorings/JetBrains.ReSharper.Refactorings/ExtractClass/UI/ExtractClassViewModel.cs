// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.ExtractClass.UI.ExtractClassViewModel):
// the automation of the extract-class page. Plain: it keeps what it is given.
namespace JetBrains.ReSharper.Refactorings.ExtractClass.UI
{
  public class ExtractClassViewModel
  {
  }
}
