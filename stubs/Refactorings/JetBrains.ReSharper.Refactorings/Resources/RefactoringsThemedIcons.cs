// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Resources.RefactoringsThemedIcons): the
// refactorings' icons, a type per icon. Plain.
namespace JetBrains.ReSharper.Refactorings.Resources
{
  public static class RefactoringsThemedIcons
  {
    public sealed class RefactorThis
    {
    }
  }
}
