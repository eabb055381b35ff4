// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope.IScopeOptionsUIBase): the editor of a scope point's
// options; it sends a new point whenever the options change, and when done.
using System;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope
{
  public interface IScopeOptionsUIBase
  {
    /// <summary>Raised with the point the options now make.</summary>
    event Action<ITemplateScopePoint> NewScopePoint;

    /// <summary>The user is done editing.</summary>
    void Done();
  }
}
