/*
 * Serialization provider consulted by the designer when it picks a serializer. It wraps the
 * current member serializer for property descriptors, and the current CodeDom serializer for
 * components, in the project-resource-aware versions.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Serialization
{
  public class JetSerializationProvider : IDesignerSerializationProvider
  {
    public object GetSerializer(IDesignerSerializationManager manager, object currentSerializer, Type objectType, Type serializerType)
    {
      // Without an existing serializer there is nothing to delegate to, so no serializer is
      // offered.
      if (currentSerializer == null)
        return null;

      if (serializerType == typeof(MemberCodeDomSerializer) &&
          typeof(PropertyDescriptor).IsAssignableFrom(objectType) &&
          !(currentSerializer is JetProjectResourceMemberCodeDomSerializer))
      {
        return new JetProjectResourceMemberCodeDomSerializer((MemberCodeDomSerializer) currentSerializer);
      }
      
      if (serializerType == typeof(CodeDomSerializer) &&
          typeof(IComponent).IsAssignableFrom(objectType) &&
          !(currentSerializer is JetProjectResourceComponentCodeDomSerializer))
      {
        return new JetProjectResourceComponentCodeDomSerializer((CodeDomSerializer) currentSerializer);
      }

      // Returning null leaves the current serializer in place.
      return null;
    }
  }
}
