// Stand-in for the IDE's code model presentation (JetBrains.ReSharper.Psi.DeclaredElementPresenter and its styles): an
// access or a declared element as a language writes it. Plain: C# keywords for an access; an element by its short name,
// or as the style says (the name qualified with the containing type when asked, a method's parameters, the type after a
// colon), with where its parts are in the text.
using System.Linq;

namespace JetBrains.ReSharper.Psi
{
  public enum NameStyle
  {
    SHORT,
    QUALIFIED,
    FQN
  }

  public enum TypeStyle
  {
    NONE,
    Default,
    Qualified
  }

  public enum TypeParameterStyle
  {
    NONE,
    Declaration,
    Full
  }

  /// <summary>How a declared element is written out (name, types, parameters).</summary>
  public class DeclaredElementPresenterStyle
  {
    public NameStyle ShowName { get; set; }
    public bool ShowParameterTypes { get; set; }
    public bool ShowParameterNames { get; set; }
    public TypeStyle ShowType { get; set; }
    public TypeParameterStyle ShowTypeParameters { get; set; }
    public TypeContainerStyle ShowTypeContainer { get; set; }
  }

  public enum TypeContainerStyle
  {
    NONE,
    AS_NAMESPACE,
    AFTER
  }

  /// <summary>The substitution of an element's type parameters; none.</summary>
  public sealed class EmptySubstitution
  {
    public static readonly EmptySubstitution INSTANCE = new EmptySubstitution();
  }

  /// <summary>Where the parts of a presented element are in its text.</summary>
  public class DeclaredElementPresenterMarking
  {
    public JetBrains.Util.TextRange NameRange { get; set; }
    public JetBrains.Util.TextRange TypeRange { get; set; }
  }

  /// <summary>Writes declared elements out as the style says: the name (qualified with the containing type when asked),
  /// a method's parameters (types, names), and the type after a colon.</summary>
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

    public static string Format(KnownLanguage language, DeclaredElementPresenterStyle style, IDeclaredElement element, EmptySubstitution substitution,
      out DeclaredElementPresenterMarking marking) => Format(language, style, element, out marking);

    public static string Format(KnownLanguage language, DeclaredElementPresenterStyle style, IDeclaredElement element, out DeclaredElementPresenterMarking marking)
    {
      var text = new System.Text.StringBuilder();
      var containingType = (element as IClrDeclaredElement)?.GetContainingType();
      if (style.ShowName != NameStyle.SHORT && containingType != null)
        text.Append(containingType.ShortName).Append('.');
      var nameStart = text.Length;
      text.Append(element.ShortName);
      marking = new DeclaredElementPresenterMarking {NameRange = new JetBrains.Util.TextRange(nameStart, text.Length)};
      if (element is IMethod method && (style.ShowParameterTypes || style.ShowParameterNames))
      {
        text.Append('(');
        text.Append(string.Join(", ", method.Parameters.Select(parameter =>
          style.ShowParameterTypes && style.ShowParameterNames ? parameter.Type + " " + parameter.ShortName :
          style.ShowParameterTypes ? parameter.Type?.ToString() : parameter.ShortName)));
        text.Append(')');
      }
      if (style.ShowType != TypeStyle.NONE)
      {
        var type = element is IMethod typed ? typed.ReturnType : element.Type();
        if (type != null)
        {
          text.Append(" : ");
          var typeStart = text.Length;
          text.Append(type);
          marking.TypeRange = new JetBrains.Util.TextRange(typeStart, text.Length);
        }
      }
      return text.ToString();
    }
  }

  public static class PresentationLanguageEx
  {
    /// <summary>The language the element is shown in; the stand-in's elements have none of their own.</summary>
    public static KnownLanguage GetPresentationLanguage(this IDeclaredElement element) => KnownLanguage.ANY;
  }
}
