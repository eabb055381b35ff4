// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Rename.RenameDataModel): what a rename
// works on: the locks, the language and the naming rules of the renamed element's file. Plain: it keeps what it is
// given.
using JetBrains.Application.Threading;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Naming.Impl;

namespace JetBrains.ReSharper.Refactorings.Rename
{
  public class RenameDataModel
  {
    public RenameDataModel(IShellLocks locks, PsiLanguageType languageType, NamingPolicyProvider primaryNamingPolicyProvider)
    {
      Locks = locks;
      LanguageType = languageType;
      PrimaryNamingPolicyProvider = primaryNamingPolicyProvider;
    }

    public IShellLocks Locks { get; }
    public PsiLanguageType LanguageType { get; }
    public NamingPolicyProvider PrimaryNamingPolicyProvider { get; }
  }
}
