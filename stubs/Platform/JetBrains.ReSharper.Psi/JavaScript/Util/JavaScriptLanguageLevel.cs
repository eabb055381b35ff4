// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.JavaScript.Util.JavaScriptLanguageLevel): the ECMAScript
// versions, oldest first.
using System;
using System.Collections.Generic;

namespace JetBrains.ReSharper.Psi.JavaScript.Util
{
  public sealed class JavaScriptLanguageLevel : IComparable<JavaScriptLanguageLevel>
  {
    public static readonly JavaScriptLanguageLevel EcmaScript3 = new JavaScriptLanguageLevel(3, "ECMAScript 3");
    public static readonly JavaScriptLanguageLevel EcmaScript5 = new JavaScriptLanguageLevel(5, "ECMAScript 5");
    public static readonly JavaScriptLanguageLevel EcmaScript6 = new JavaScriptLanguageLevel(6, "ECMAScript 2015");
    public static readonly JavaScriptLanguageLevel EcmaScript2016 = new JavaScriptLanguageLevel(7, "ECMAScript 2016");

    private JavaScriptLanguageLevel(int order, string name)
    {
      Order = order;
      Name = name;
    }

    public int Order { get; }
    public string Name { get; }

    public static IEnumerable<JavaScriptLanguageLevel> EnumerateVersions() => new[] { EcmaScript3, EcmaScript5, EcmaScript6, EcmaScript2016 };

    public int CompareTo(JavaScriptLanguageLevel other) => Order.CompareTo(other.Order);

    public override string ToString() => Name;
  }
}
