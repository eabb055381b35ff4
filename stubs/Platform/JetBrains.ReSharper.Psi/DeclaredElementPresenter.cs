// Stand-in for the IDE's code model presentation (JetBrains.ReSharper.Psi.DeclaredElementPresenter): an access or a
// declared element as a language writes it. Plain: C# keywords; an element by its short name.
namespace JetBrains.ReSharper.Psi
{
  public static class DeclaredElementPresenter
  {
    public static string Format(PsiLanguageType language, AccessRights accessRights)
    {
      switch (accessRights)
      {
        case AccessRights.PUBLIC: return "public";
        case AccessRights.INTERNAL: return "internal";
        case AccessRights.PROTECTED: return "protected";
        case AccessRights.PROTECTED_OR_INTERNAL: return "protected internal";
        case AccessRights.PROTECTED_AND_INTERNAL: return "private protected";
        case AccessRights.PRIVATE: return "private";
        default: return "";
      }
    }

    public static string Format(PsiLanguageType language, IDeclaredElement element) => element?.ShortName ?? "";
  }
}
