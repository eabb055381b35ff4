// Stand-in for the IDE platform's icon emitters (JetBrains.Application.Icons.Emitters.ThemedIconsImport): the
// pack id of the icon classes nested in a type, its name less the "ThemedIcons" ending.
namespace JetBrains.Application.Icons.Emitters
{
  public static class ThemedIconsImport
  {
    public static class IconPackInput
    {
      public static string MakeIconPackIdentifier(string typeName)
      {
        const string suffix = "ThemedIcons";
        return typeName.Length > suffix.Length && typeName.EndsWith(suffix) ? typeName.Substring(0, typeName.Length - suffix.Length) : typeName;
      }
    }
  }
}
