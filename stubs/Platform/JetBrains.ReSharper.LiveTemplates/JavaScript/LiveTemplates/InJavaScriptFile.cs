// Stand-in for the IDE's JavaScript live templates (JetBrains.ReSharper.LiveTemplates.JavaScript.LiveTemplates, the
// namespace of part 037's JavaScript scope editor, where it and the editor's provider find these host types without an
// import): a scope point in JavaScript files of a range of language levels, optionally also in TypeScript.
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Psi.JavaScript.Util;

namespace JetBrains.ReSharper.LiveTemplates.JavaScript.LiveTemplates
{
  public class InJavaScriptFile : TemplateScopePointBase
  {
    public InJavaScriptFile(JavaScriptLanguageLevel minimumJsLanguageVersion, JavaScriptLanguageLevel maximumJsLanguageVersion,
      bool availableInTypeScript, bool availableInJson)
    {
      MinimumJsLanguageVersion = minimumJsLanguageVersion;
      MaximumJsLanguageVersion = maximumJsLanguageVersion;
      AvailableInTypeScript = availableInTypeScript;
    }

    public JavaScriptLanguageLevel MinimumJsLanguageVersion { get; }
    public JavaScriptLanguageLevel MaximumJsLanguageVersion { get; }
    public bool AvailableInTypeScript { get; }

    public override string PresentableShortName =>
      "JavaScript (" + MinimumJsLanguageVersion + " to " + MaximumJsLanguageVersion + (AvailableInTypeScript ? ", TypeScript" : "") + ")";

    public override string QuickListUID => "JavaScript";

    public InJavaScriptFile NewInstance(JavaScriptLanguageLevel minimum, JavaScriptLanguageLevel maximum, bool availableInTypeScript,
      bool availableInJson) => new InJavaScriptFile(minimum, maximum, availableInTypeScript, availableInJson);
  }
}
