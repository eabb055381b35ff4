/*
 * Designer options with a grid of the size given at construction, shown and snapped to, with snap
 * lines off and smart tags on.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms.Design;

#nullable disable

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Options;

internal class DesignerOptionServiceExt4Grid : DesignerOptionService
{
  private readonly Size myGridSize;

  public DesignerOptionServiceExt4Grid(Size gridSize) => myGridSize = gridSize;

  protected override void PopulateOptionCollection(DesignerOptionCollection options)
  {
    // Options are populated once, for the root collection; nested collections return immediately.
    if (options.Parent != null)
      return;
    var designerOptions = new DesignerOptions()
    {
      GridSize = myGridSize,
      SnapToGrid = true,
      ShowGrid = true,
      UseSnapLines = false,
      UseSmartTags = true
    };
    // The DesignerOptions properties are exposed under a WindowsFormsDesigner collection with a
    // General child.
    var optionCollection = CreateOptionCollection(options, "WindowsFormsDesigner", null);
    CreateOptionCollection(optionCollection, "General", designerOptions);
  }
}
