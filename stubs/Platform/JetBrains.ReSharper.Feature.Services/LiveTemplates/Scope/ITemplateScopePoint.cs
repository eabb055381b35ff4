// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope.ITemplateScopePoint): where a template is available (a
// language, a file kind, everywhere), its name, and the quick list of its kind.
using System;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope
{
  public interface ITemplateScopePoint
  {
    Guid UID { get; }

    string PresentableShortName { get; }

    /// <summary>The id of the quick list of templates of this kind of place.</summary>
    string QuickListUID { get; }

    /// <summary>Whether a place of this point (as a real point of a text, given) is one where a template of this point
    /// is available.</summary>
    bool IsSubsetOf(ITemplateScopePoint templatePoint);
  }
}
