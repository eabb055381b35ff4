/*
 * Deserializes designer code where a component property is assigned from a project resource class,
 * and hands all other work to a wrapped default serializer. An assignment is recognised by markers
 * in the right-hand expression's UserData. The resource file is found through
 * JetProjectResourceService, the resource's image is set on the property, and the ProjectResource
 * itself is stored in the component site's IDictionaryService. The storage key is
 * ProjectResourceDictionaryBaseId plus the property name, and
 * JetProjectResourceMemberCodeDomSerializer reads it back on save, so both classes must build the
 * key the same way.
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
  public class JetProjectResourceComponentCodeDomSerializer : CodeDomSerializer
  {
    /// <summary>
    /// Serializer that was current before this wrapper was installed; every case not recognised as
    /// a project resource falls through to it.
    /// </summary>
    [NotNull] private readonly CodeDomSerializer myDefaultSerializer;
    private const string ProjectResourceId = "ProjectGlobalResource";
    private const string ProjectResourceStrongTypeName = "ResourceClassStrongName";
    /// <summary>
    /// Public so the member serializer can build the same dictionary key; for an Image property the
    /// key is JetProjectResource-Image.
    /// </summary>
    public const string ProjectResourceDictionaryBaseId = "JetProjectResource-";

    public JetProjectResourceComponentCodeDomSerializer([NotNull] CodeDomSerializer defaultSerializer)
    {
      myDefaultSerializer = defaultSerializer;
    }

    public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
    {
      var statements = codeObject as CodeStatementCollection;
      if (statements != null)
      {
        // Stays null until the first statement that is not a resource assignment goes through the
        // default serializer. That call's return value becomes the result for the whole
        // collection, so a collection made only of resource assignments yields null.
        object result = null;
        
        foreach (CodeStatement statement in statements)
        {
          // Resource assignments are applied directly and skip the branches below. Later ordinary
          // statements go through the base DeserializeStatement, because the result has already
          // been taken from the first one.
          if (!TryDeserializeProjectResourceStatement(manager, statement))
            if (result == null)
            {
              // Just deserialize this statement
              result = myDefaultSerializer.Deserialize(manager, new CodeStatementCollection(new[] { statement }));
            }
            else
              // Component created already, but we should deserialize this statement
              DeserializeStatement(manager, statement);
        }

        return result;
      }

      // Anything other than a statement collection is left entirely to the default serializer.
      return myDefaultSerializer.Deserialize(manager, codeObject);
    }

    private bool TryDeserializeProjectResourceStatement(IDesignerSerializationManager manager, CodeStatement statement)
    {
      // Only assignments are candidates; any other statement kind returns false and is
      // deserialized normally.
      if (statement is CodeAssignStatement assignStatement)
        return TryDeserializeProjectResourceAssigmentStatement(manager, assignStatement);

      return false;
    }

    /// <summary>
    /// this.pictureBox1.Image = ProjectResourceFile.ImageResource1;
    /// </summary>
    private bool TryDeserializeProjectResourceAssigmentStatement(IDesignerSerializationManager manager, CodeAssignStatement assignStatement)
    {
      var targetPropertyExpression = assignStatement.Left as CodePropertyReferenceExpression;
      if (targetPropertyExpression == null)
        return false;

      var valuePropertyExpression = assignStatement.Right as CodePropertyReferenceExpression;
      if (valuePropertyExpression == null)
        return false;

      // The left-hand target, for example this.pictureBox1, is resolved through the default
      // serializer. A target that is not an IComponent leaves the statement to normal
      // deserialization.
      var component = myDefaultSerializer.Deserialize(manager, targetPropertyExpression.TargetObject) as IComponent;
      if (component == null)
        return false;

      // Lookup is case-sensitive because ignoreCase is false, so the property name must match the
      // descriptor's name exactly.
      var propertyDescriptor = TypeDescriptor.GetProperties(component).Find(targetPropertyExpression.PropertyName, false);
      if (propertyDescriptor == null)
        return false;
      
      var resource = TryGetPropertyReferenceResource(manager, valuePropertyExpression);
      if (resource == null)
        return false;
      
      // The property receives the resource's Image, and only then is the resource recorded. A
      // failure at any earlier step therefore changes nothing on the component.
      propertyDescriptor.SetValue(component, resource.Value.Image);
      SaveComponentResource(component, targetPropertyExpression.PropertyName, resource.Value);
      return true;
    }

    private static ProjectResource? TryGetPropertyReferenceResource(IDesignerSerializationManager manager, CodePropertyReferenceExpression propertyReferenceExpression)
    {
      // Only expressions tagged in UserData with ProjectResourceId count as project resources. The
      // strong type name is then read from a second UserData key on the same expression.
      var isProjectResource = propertyReferenceExpression.UserData.Contains(ProjectResourceId);
      if (!isProjectResource)
        return null;

      var strongTypeName = (string)propertyReferenceExpression.UserData[ProjectResourceStrongTypeName];
      var resourceService = manager.GetService<JetProjectResourceService>().NotNull("resourceService != null");
      // A strong type name unknown to the resource service yields null, which sends the statement
      // back to the default path.
      var projectResourceFile = resourceService.GetProjectResourceFile(strongTypeName);
      if (projectResourceFile == null)
        return null;

      var resourceName = propertyReferenceExpression.PropertyName;
      // The referenced property name is the resource name within that file, so ImageResource1 is
      // looked up through the file's indexer.
      return projectResourceFile[resourceName];
    }

    private static void SaveComponentResource(IComponent component, string propertyName, ProjectResource resource)
    {
      // The member serializer emits its own resource assignment only when it finds this entry;
      // without it the property is written by the default member serializer.
      var dictionaryService = component.Site.GetService<IDictionaryService>().NotNull("dictionaryService != null");
      // This key should be identical to the key in JetProjectResourceService
      dictionaryService.SetValue(ProjectResourceDictionaryBaseId + propertyName, resource);
    }

    /// <summary>
    /// This and the remaining overrides forward unchanged to the default serializer.
    /// </summary>
    public override string GetTargetComponentName(CodeStatement statement, CodeExpression expression, System.Type targetType)
    {
      return myDefaultSerializer.GetTargetComponentName(statement, expression, targetType);
    }

    public override object Serialize(IDesignerSerializationManager manager, object value)
    {
      return myDefaultSerializer.Serialize(manager, value);
    }

    public override object SerializeAbsolute(IDesignerSerializationManager manager, object value)
    {
      return myDefaultSerializer.SerializeAbsolute(manager, value);
    }

    public override CodeStatementCollection SerializeMember(IDesignerSerializationManager manager, object owningObject,
      MemberDescriptor member)
    {
      return myDefaultSerializer.SerializeMember(manager, owningObject, member);
    }

    public override CodeStatementCollection SerializeMemberAbsolute(IDesignerSerializationManager manager,
      object owningObject, MemberDescriptor member)
    {
      return myDefaultSerializer.SerializeMemberAbsolute(manager, owningObject, member);
    }
  }
}
