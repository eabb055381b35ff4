// Stand-in for the IDE's code model caches (JetBrains.ReSharper.Psi.Caches.IPsiCaches, PsiCaches): brought up to date
// with the code on request. Plain: nothing is cached, so they are always up to date.
namespace JetBrains.ReSharper.Psi.Caches
{
  public interface IPsiCaches
  {
    void Update();
  }

  public class PsiCaches : IPsiCaches
  {
    public void Update()
    {
    }
  }
}
