using System.Collections.Generic;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder;

namespace JetBrains.ReSharper.LiveTemplates.TemplateBuilder
{
  /// <summary>
  /// A template being made from a selection: what the builder found (the template, its fields, the contexts it may get)
  /// and which of the fields the user keeps. Every field is kept at first.
  /// </summary>
  public class TemplateBuildingData
  {
    private readonly HashSet<TemplateBuilderField> mySelected;

    public TemplateBuildingData(TemplateBuilderResult templateBuilderResult)
    {
      TemplateBuilderResult = templateBuilderResult;
      mySelected = new HashSet<TemplateBuilderField>(templateBuilderResult.Fields);
    }

    public TemplateBuilderResult TemplateBuilderResult { get; }

    public bool IsSelected(TemplateBuilderField field) => mySelected.Contains(field);

    public void SetSelected(TemplateBuilderField field, bool selected)
    {
      if (selected) mySelected.Add(field);
      else mySelected.Remove(field);
    }
  }
}
