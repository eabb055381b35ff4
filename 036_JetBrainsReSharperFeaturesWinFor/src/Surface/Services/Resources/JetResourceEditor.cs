using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Views.Controls;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources
{
  /// <summary>
  /// Edits an image property with the resource editor dialog: the image is either a local one or an image of a
  /// project resource file, which is recorded on the component so that the code refers to the resource.
  /// </summary>
  public class JetResourceEditor : UITypeEditor
  {
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      var component = context?.Instance as IComponent;
      var propertyName = context?.PropertyDescriptor?.Name;
      // The designer's services are reached through the component's site.
      var services = component?.Site ?? provider;
      var current = component != null && propertyName != null
        ? JetProjectResourceService.GetComponentResource(component, propertyName)
        : null;
      using (var dialog = current.HasValue && !current.Value.IsEmpty
               ? new JetResourceEditorDialog(services, current.Value)
               : new JetResourceEditorDialog(services, value as Image))
      {
        var editorService = provider.GetService<IWindowsFormsEditorService>();
        var result = editorService != null ? editorService.ShowDialog(dialog) : dialog.ShowDialog();
        if (result != DialogResult.OK)
          return value;

        var resourceService = services.GetService<JetProjectResourceService>();
        foreach (var createdResource in dialog.CreatedProjectResources)
          resourceService?.AddProjectResource(createdResource);
        if (component != null && propertyName != null)
          JetProjectResourceService.SetComponentResource(component, propertyName, dialog.AddedResource.Resource);
        return dialog.AddedResource.ResultImage;
      }
    }
  }
}
