// Stand-in for the IDE's intentions (JetBrains.ReSharper.Intentions.CSharp.DisableWarning.DisableBySuppressMessageHelper):
// finding the SuppressMessage attribute type and adding an instance of it to a member declaration.
using System.Collections.Generic;
using JetBrains.Metadata.Reader.API;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.Tree;

namespace JetBrains.ReSharper.Intentions.CSharp.DisableWarning
{
  public static class DisableBySuppressMessageHelper
  {
    public static readonly IClrTypeName SuppressMessageAttributeFqn = new ClrTypeName("System.Diagnostics.CodeAnalysis.SuppressMessageAttribute");

    /// <summary>The attribute type as the declaration's code model knows it, or null.</summary>
    public static ITypeElement FindSuppressMessageAttribute(IClassMemberDeclaration declaration) =>
      declaration.GetPsiServices().Symbols.GetTypeElementByCLRName(SuppressMessageAttributeFqn.FullName);

    /// <summary>[SuppressMessage(category, justification-as-check-id, MessageId = messageId)].</summary>
    public static IAttribute CreateSuppressAttribute(CSharpElementFactory factory, ITypeElement attributeType, string checkId,
      string category, string messageId)
    {
      var named = new Dictionary<string, object>();
      if (messageId != null)
        named.Add("MessageId", messageId);
      return factory.CreateAttribute(attributeType, new object[] {category, checkId}, named);
    }

    public static void AppendAttribute(CSharpElementFactory factory, IClassMemberDeclaration declaration, IAttribute attribute)
    {
      var attributes = declaration.Attributes;
      declaration.AddAttributeAfter(attribute, attributes.Count == 0 ? null : attributes[attributes.Count - 1]);
    }
  }
}
