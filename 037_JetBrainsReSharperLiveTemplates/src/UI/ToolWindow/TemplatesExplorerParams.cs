using System.Collections.Generic;
using JetBrains.Application.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;

namespace JetBrains.ReSharper.LiveTemplates.UI.ToolWindow
{
  /// <summary>
  /// What a <see cref="TemplatesFilterPanel"/> lists and how: the kind of templates, the store they are read from, the
  /// real scope points a template must be available in (null: any), and the panel's extras.
  /// </summary>
  public class TemplatesExplorerParams
  {
    public TemplateApplicability Applicability { get; set; }

    /// <summary>Each template row has a check box; the checked rows are the selected templates.</summary>
    public bool ShowCheckboxes { get; set; }

    /// <summary>The quick list of the selected scope category is shown beside the templates.</summary>
    public bool UseQuicklist { get; set; }

    /// <summary>Each template row shows the key that picks it (1-9, then A-Z).</summary>
    public bool ShowMnemonics { get; set; }

    /// <summary>The templates listed are those available in one of these points; null lists every template.</summary>
    public IEnumerable<ITemplateScopePoint> RealScopePoints { get; set; }

    public IContextBoundSettingsStore InitialStore { get; set; }

    /// <summary>The panel reloads the store's templates when they change and each time it becomes visible.</summary>
    public bool ListenSettingsEvents { get; set; } = true;
  }
}
