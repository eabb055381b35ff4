/*
 * Writes a component property that has a recorded project resource back out as an assignment from
 * the resource class; otherwise it delegates to the wrapped default member serializer. The
 * ProjectResource is read from the component site's IDictionaryService under
 * ProjectResourceDictionaryBaseId plus the property name, where
 * JetProjectResourceComponentCodeDomSerializer stored it. The emitted statement has the form
 * component.Property = global::StrongTypeName.ID.
 */
using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using JetBrains.Annotations;
using JetBrains.Diagnostics;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Serialization
{
  public class JetProjectResourceMemberCodeDomSerializer : MemberCodeDomSerializer
  {
    [NotNull] private readonly MemberCodeDomSerializer myDefaultSerializer;

    public JetProjectResourceMemberCodeDomSerializer([NotNull] MemberCodeDomSerializer defaultSerializer)
    {
      myDefaultSerializer = defaultSerializer;
    }

    public override void Serialize(IDesignerSerializationManager manager, object value, MemberDescriptor descriptor, CodeStatementCollection statements)
    {
      // The default serializer is called only when the resource path added nothing, so a property
      // is not written twice.
      if (!SerializeProjectResource(manager, value, descriptor, statements))
        myDefaultSerializer.Serialize(manager, value, descriptor, statements); // pay it forward
    }

    private bool SerializeProjectResource(IDesignerSerializationManager manager, object value, MemberDescriptor descriptor, CodeStatementCollection statements)
    {
      // Only serialize it when this is a PropertyDescriptor
      if (!(descriptor is PropertyDescriptor propertyDescriptor))
        return false;

      // Only serialize it when we have a component
      if (!(value is IComponent component))
        return false;
      
      // Only serialize if necessary
      if (!propertyDescriptor.ShouldSerializeValue(component))
        return false;
      
      // Builds the expression naming the component, for example this.pictureBox1; without one
      // there is nothing to assign to.
      var componentExpression = SerializeToExpression(manager, value);
      if (componentExpression == null)
        return false;

      // A missing dictionary service or a missing recorded entry both return false instead of
      // failing, and the property is then serialized the default way.
      var dictionaryService = component.Site.TryGetService<IDictionaryService>();
      if (dictionaryService == null)
        return false;

      // This key should be identical to the key in JetProjectResourceService
      var dictionaryKey = JetProjectResourceComponentCodeDomSerializer.ProjectResourceDictionaryBaseId + propertyDescriptor.Name;
      ProjectResource resource;
      if (dictionaryService.GetValue(dictionaryKey) is ProjectResource recordedResource)
        resource = recordedResource;
      else
        return false;
      
      // GlobalReference makes the C# generator prefix the type with global::, which keeps the name
      // from binding to a nearer type or namespace with the same name.
      var property = new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(new CodeTypeReference(resource.StrongTypeName, CodeTypeReferenceOptions.GlobalReference)), resource.ID);
      var statement = new CodeAssignStatement(new CodePropertyReferenceExpression(componentExpression, propertyDescriptor.Name), property);
      statements.Add(statement);
      return true;
    }

    /// <summary>
    /// The default serializer alone decides this; Serialize adds its own ShouldSerializeValue check
    /// before taking the resource path.
    /// </summary>
    public override bool ShouldSerialize(IDesignerSerializationManager manager, object value, MemberDescriptor descriptor)
    {
      return myDefaultSerializer.ShouldSerialize(manager, value, descriptor);
    }
  }
}
