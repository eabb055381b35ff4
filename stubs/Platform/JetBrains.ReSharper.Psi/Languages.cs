// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Languages): the languages registered. Plain: those
// registered with it.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Psi
{
  public class Languages
  {
    public static Languages Instance { get; } = new Languages();

    private readonly List<PsiLanguageType> myAll = new List<PsiLanguageType>();

    public IEnumerable<PsiLanguageType> All => myAll;

    public void Register(PsiLanguageType language)
    {
      if (!myAll.Contains(language)) myAll.Add(language);
    }
  }
}
