/*
 * Designer options that turn on snap lines and smart tags, leaving grid size, display and snapping
 * at the DesignerOptions defaults.
 */
using System.ComponentModel.Design;
using System.Windows.Forms.Design;

#nullable disable

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Options;

internal class DesignerOptionServiceExt4SnapLines : DesignerOptionService
{
  protected override void PopulateOptionCollection(DesignerOptionCollection options)
  {
    // Only the root collection is populated; calls for nested collections add nothing.
    if (options.Parent != null)
      return;
    var designerOptions = new DesignerOptions()
    {
      UseSnapLines = true,
      UseSmartTags = true
    };
    var optionCollection = CreateOptionCollection(options, "WindowsFormsDesigner", null);
    CreateOptionCollection(optionCollection, "General", designerOptions);
  }
}
