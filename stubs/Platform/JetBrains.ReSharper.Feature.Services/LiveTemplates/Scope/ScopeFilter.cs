// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope.ScopeFilter): which
// scope points a template of a kind may have.
namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope
{
  public enum ScopeFilter
  {
    Language,
    Project,
    All
  }
}
