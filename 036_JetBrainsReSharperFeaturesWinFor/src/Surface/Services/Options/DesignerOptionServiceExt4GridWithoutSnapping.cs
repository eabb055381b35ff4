/*
 * Designer options that show a grid of the size given at construction without snapping controls to
 * it, with snap lines off and smart tags on.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms.Design;

#nullable disable

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Options;

internal class DesignerOptionServiceExt4GridWithoutSnapping : DesignerOptionService
{
  private readonly Size myGridSize;

  public DesignerOptionServiceExt4GridWithoutSnapping(Size gridSize) => myGridSize = gridSize;

  protected override void PopulateOptionCollection(DesignerOptionCollection options)
  {
    // Only the root collection is populated; calls for nested collections return at once.
    if (options.Parent != null)
      return;
    DesignerOptions designerOptions = new DesignerOptions();
    designerOptions.GridSize = myGridSize;
    designerOptions.SnapToGrid = false;
    designerOptions.ShowGrid = true;
    designerOptions.UseSnapLines = false;
    designerOptions.UseSmartTags = true;
    // The nesting matches the snapping variant, so only the option values differ between the two.
    var optionCollection = CreateOptionCollection(options, "WindowsFormsDesigner", null);
    CreateOptionCollection(optionCollection, "General", designerOptions);
  }
}
