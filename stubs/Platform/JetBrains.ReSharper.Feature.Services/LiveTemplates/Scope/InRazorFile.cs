// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope.InRazorFile): in
// Razor files, optionally of one code-behind language.
using JetBrains.ReSharper.Psi.Razor;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope
{
  public class InRazorFile : TemplateScopePointBase
  {
    public InRazorFile(RazorLanguage codeBehindLanguage = null)
    {
      CodeBehindLanguage = codeBehindLanguage;
    }

    public RazorLanguage CodeBehindLanguage { get; }

    public override string PresentableShortName => "Razor" + (CodeBehindLanguage == null ? "" : " (" + CodeBehindLanguage.Name + ")");

    public InRazorFile NewInstance(RazorLanguage codeBehindLanguage) => new InRazorFile(codeBehindLanguage);
  }
}
