// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope.IScopeCategoryUIProvider): a category of scopes in the
// templates explorer (a language): its main point, its default scopes for new templates, and the editor of a point's
// options.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope
{
  public interface IScopeCategoryUIProvider
  {
    string CategoryCaption { get; }

    ITemplateScopePoint MainPoint { get; }

    IEnumerable<ITemplateScopePoint> BuildDefaultScopes();

    /// <summary>Whether a template's point belongs to the category.</summary>
    bool HavePresentation(ITemplateScopePoint point);

    IScopeOptionsUIBase CreateUI(ITemplateScopePoint point);
  }
}
