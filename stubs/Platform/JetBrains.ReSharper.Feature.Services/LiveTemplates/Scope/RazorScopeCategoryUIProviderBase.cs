// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope.RazorScopeCategoryUIProviderBase): the Razor scope
// category.
namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope
{
  public abstract class RazorScopeCategoryUIProviderBase : ScopeCategoryUIProviderBase
  {
    protected RazorScopeCategoryUIProviderBase() : base(new InRazorFile())
    {
    }
  }
}
