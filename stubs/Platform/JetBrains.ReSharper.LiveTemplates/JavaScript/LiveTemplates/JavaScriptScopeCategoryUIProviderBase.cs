// Stand-in for the IDE's JavaScript live templates (JetBrains.ReSharper.LiveTemplates.JavaScript.LiveTemplates, the
// namespace of part 037's JavaScript scope editor, where it and the editor's provider find these host types without an
// import): the JavaScript scope category; its main point takes every level from ECMAScript 5 on.
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Psi.JavaScript.Util;

namespace JetBrains.ReSharper.LiveTemplates.JavaScript.LiveTemplates
{
  public abstract class JavaScriptScopeCategoryUIProviderBase : ScopeCategoryUIProviderBase
  {
    protected JavaScriptScopeCategoryUIProviderBase()
      : base(new InJavaScriptFile(JavaScriptLanguageLevel.EcmaScript5, JavaScriptLanguageLevel.EcmaScript2016, false, false))
    {
    }

    public override string CategoryCaption => "JavaScript";
  }
}
