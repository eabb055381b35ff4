// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.ChangeSignature.IChangeSignaturePage):
// the change-signature page, which its parameter list asks to update.
namespace JetBrains.ReSharper.Refactorings.ChangeSignature
{
  public interface IChangeSignaturePage
  {
    void UpdateUI(bool updateParametersList);
  }
}
