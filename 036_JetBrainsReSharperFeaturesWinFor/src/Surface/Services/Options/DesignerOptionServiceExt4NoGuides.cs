/*
 * Designer options with no visible grid, no grid snapping and no snap lines, leaving smart tags
 * on.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms.Design;

#nullable disable

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Options;

internal class DesignerOptionServiceExt4NoGuides : DesignerOptionService
{
  protected override void PopulateOptionCollection(DesignerOptionCollection options)
  {
    if (options.Parent != null)
      return;
    var designerOptions = new DesignerOptions()
    {
      GridSize = new Size(8, 8),
      SnapToGrid = false,
      ShowGrid = false,
      UseSnapLines = false,
      UseSmartTags = true
    };
    var optionCollection = CreateOptionCollection(options, "WindowsFormsDesigner", null);
    CreateOptionCollection(optionCollection, "General", designerOptions);
  }
}
