// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.EncapsulateField.UI.EncapsulateFieldViewModel): the automation of the
// encapsulate-field page. Plain: it keeps what it is given.
namespace JetBrains.ReSharper.Refactorings.EncapsulateField.UI
{
  public class EncapsulateFieldViewModel
  {
  }
}
