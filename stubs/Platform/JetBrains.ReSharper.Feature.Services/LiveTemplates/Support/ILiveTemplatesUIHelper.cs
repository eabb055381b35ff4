// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Support.ILiveTemplatesUIHelper): the dialogs the live templates
// core asks the UI for (those in host types; the UI's own types stay off it).
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using System;
using System.Collections.Generic;
using JetBrains.Application.Settings;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Context;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Macros;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Support
{
  public interface ILiveTemplatesUIHelper
  {
    ICollection<ITemplateScopePoint> SelectScopePoints(ScopeFilter scopeFilter, IEnumerable<ITemplateScopePoint> scopePoints);

    bool ChooseNewMacro(Lifetime chooseLifetime, ICollection<ITemplateScopePoint> templateScopePoints, IMacroDefinition prevMacro,
      out IMacroDefinition selectedMacro);

    Template ChooseTemplate(IContextBoundSettingsStore boundStore, IEnumerable<QuickListSupport> instanceQuickListSupports,
      TemplateApplicability templateApplicability, Action<Template> onSelect);

    string GetMasterpageEntityName(Template template, TemplateAcceptanceContext acceptanceContext);
  }
}
