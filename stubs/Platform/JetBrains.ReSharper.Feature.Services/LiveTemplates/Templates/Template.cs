// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates.Template): a
// template: its shortcut, description, text with $fields$, kinds, categories, context and scope points. Plain: a data
// object.
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using System;
using System.Collections.Generic;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Context;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates
{
  /// <summary>
  /// Keeps a template's values in plain properties. A new template gets a fresh random UID, and
  /// SetScopePoints replaces the whole scope point list rather than adding to it.
  /// </summary>
  public class Template
  {
    private readonly List<ITemplateScopePoint> myScopePoints = new List<ITemplateScopePoint>();

    public Template(string shortcut, string description, string text, bool reformat, bool shortenQualifiedReferences,
      bool showAsSurround, TemplateApplicability[] applicability)
    {
      Shortcut = shortcut;
      Description = description;
      Text = text;
      Reformat = reformat;
      ShortenQualifiedReferences = shortenQualifiedReferences;
      Applicability = applicability;
    }

    public Guid UID { get; set; } = Guid.NewGuid();
    public string Shortcut { get; set; }
    public string Description { get; set; }
    public string Text { get; set; }
    public bool Reformat { get; set; }
    public bool ShortenQualifiedReferences { get; set; }
    public TemplateApplicability[] Applicability { get; }
    public ICollection<string> Categories { get; } = new List<string>();
    public ITemplateContext Context { get; set; }
    public IEnumerable<ITemplateScopePoint> ScopePoints => myScopePoints;

    public void SetScopePoints(IEnumerable<ITemplateScopePoint> points)
    {
      myScopePoints.Clear();
      myScopePoints.AddRange(points);
    }

    public override string ToString() => string.IsNullOrEmpty(Shortcut) ? Description : Shortcut + " (" + Description + ")";
  }
}
