// Stand-in for the IDE's naming (JetBrains.ReSharper.Psi.Naming.Impl.NamingUtil): whether a text is an identifier.
// Plain: a C# identifier: a letter or underscore, then letters, digits or underscores, with an optional @ before it;
// null is none.
namespace JetBrains.ReSharper.Psi.Naming.Impl
{
  public static class NamingUtil
  {
    public static bool IsIdentifier(string name)
    {
      if (string.IsNullOrEmpty(name)) return false;
      if (name[0] == '@') name = name.Substring(1);
      if (name.Length == 0 || !(char.IsLetter(name[0]) || name[0] == '_')) return false;
      foreach (var c in name)
        if (!(char.IsLetterOrDigit(c) || c == '_')) return false;
      return true;
    }
  }
}
