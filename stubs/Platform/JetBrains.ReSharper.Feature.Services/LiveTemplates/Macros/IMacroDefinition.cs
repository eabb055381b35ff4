// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.Macros.IMacroDefinition):
// a macro that fills a template's field (a type name, the file name, ...).
using System.Collections.Generic;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Macros
{
  public interface IMacroDefinition
  {
    string Name { get; }

    string Description { get; }

    /// <summary>Whether the macro works where the template's points are.</summary>
    bool IsAvailable(ICollection<ITemplateScopePoint> scopePoints);
  }
}
