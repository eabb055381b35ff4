// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope.ScopeCategoryUIProviderBase): the base of a scope
// category: its main point names it; its default scope for new templates is the main point; a point belongs to it when
// it is of the main point's kind.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope
{
  public abstract class ScopeCategoryUIProviderBase : IScopeCategoryUIProvider
  {
    protected ScopeCategoryUIProviderBase(ITemplateScopePoint mainPoint)
    {
      MainPoint = mainPoint;
    }

    public virtual string CategoryCaption => MainPoint.PresentableShortName;

    public ITemplateScopePoint MainPoint { get; }

    public virtual IEnumerable<ITemplateScopePoint> BuildDefaultScopes() => new[] { MainPoint };

    public virtual bool HavePresentation(ITemplateScopePoint point) => point != null && point.GetType() == MainPoint.GetType();

    public abstract IScopeOptionsUIBase CreateUI(ITemplateScopePoint point);

    public override string ToString() => CategoryCaption;
  }
}
