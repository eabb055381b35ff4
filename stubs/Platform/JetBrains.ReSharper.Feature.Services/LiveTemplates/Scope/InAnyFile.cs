// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope.InAnyFile):
// everywhere.
namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope
{
  public class InAnyFile : TemplateScopePointBase
  {
    public override string PresentableShortName => "Everywhere";

    public override bool IsSubsetOf(ITemplateScopePoint templatePoint) => templatePoint != null;
  }
}
