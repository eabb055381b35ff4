using System;
using System.Windows.Forms;
using JetBrains.Application.UI.Components;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder;
using JetBrains.ReSharper.LiveTemplates.TemplateBuilder;

namespace JetBrains.ReSharper.LiveTemplates.UI
{
  /// <summary>
  /// Lists the fields the builder put into a template made from a selection, each checked while it is kept; checking
  /// or unchecking one changes the building data and raises <see cref="SelectedFieldsChanged"/>.
  /// </summary>
  public class FieldSelectionControl : UserControl
  {
    private readonly TemplateBuildingData myData;
    private readonly CheckedListBox myFields;

    public FieldSelectionControl(TemplateBuildingData templateBuildingData, IUIApplication environment)
    {
      myData = templateBuildingData;
      myFields = new CheckedListBox { Name = "Fields", Dock = DockStyle.Fill, CheckOnClick = true };
      foreach (var field in templateBuildingData.TemplateBuilderResult.Fields)
        myFields.Items.Add(field, templateBuildingData.IsSelected(field));
      myFields.ItemCheck += (sender, args) =>
      {
        myData.SetSelected((TemplateBuilderField) myFields.Items[args.Index], args.NewValue == CheckState.Checked);
        SelectedFieldsChanged?.Invoke(this, EventArgs.Empty);
      };
      Controls.Add(myFields);
    }

    public event EventHandler SelectedFieldsChanged;
  }
}
