// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IDeclaredElementEnvoy, DeclaredElementEnvoy<T>): a
// declared element kept across changes of the code. Plain: it keeps the element.
namespace JetBrains.ReSharper.Psi
{
  public interface IDeclaredElementEnvoy
  {
    IDeclaredElement GetValidDeclaredElement();
  }

  public class DeclaredElementEnvoy<T> : IDeclaredElementEnvoy where T : class, IDeclaredElement
  {
    private readonly T myElement;

    public DeclaredElementEnvoy(T element)
    {
      myElement = element;
    }

    public T GetValidDeclaredElement() => myElement;

    IDeclaredElement IDeclaredElementEnvoy.GetValidDeclaredElement() => myElement;
  }
}
