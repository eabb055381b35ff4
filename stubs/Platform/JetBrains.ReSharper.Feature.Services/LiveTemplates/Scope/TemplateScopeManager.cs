// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope.TemplateScopeManager): the kinds of scope points there
// are. Plain: those registered with it.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope
{
  public class TemplateScopeManager
  {
    public List<ITemplateScopePoint> AllPoints { get; } = new List<ITemplateScopePoint>();

    /// <summary>The points a template of the filter's kind may have; every point for All.</summary>
    public IEnumerable<ITemplateScopePoint> GetPoints(ScopeFilter filter) => AllPoints;
  }
}
