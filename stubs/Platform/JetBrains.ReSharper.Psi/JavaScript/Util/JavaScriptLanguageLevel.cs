// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.JavaScript.Util.JavaScriptLanguageLevel): the ECMAScript
// versions, oldest first.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Psi.JavaScript.Util
{
  /// <summary>
  /// A closed set of four levels, built only here; EnumerateVersions lists them oldest first, and
  /// ToString gives each level's name.
  /// </summary>
  public sealed class JavaScriptLanguageLevel
  {
    public static readonly JavaScriptLanguageLevel EcmaScript3 = new JavaScriptLanguageLevel("ECMAScript 3");
    public static readonly JavaScriptLanguageLevel EcmaScript5 = new JavaScriptLanguageLevel("ECMAScript 5");
    public static readonly JavaScriptLanguageLevel EcmaScript6 = new JavaScriptLanguageLevel("ECMAScript 2015");
    public static readonly JavaScriptLanguageLevel EcmaScript2016 = new JavaScriptLanguageLevel("ECMAScript 2016");

    private JavaScriptLanguageLevel(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public static IEnumerable<JavaScriptLanguageLevel> EnumerateVersions() => new[] { EcmaScript3, EcmaScript5, EcmaScript6, EcmaScript2016 };

    public override string ToString() => Name;
  }
}
