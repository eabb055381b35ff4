using System.Linq;
using JetBrains.Metadata.Reader.API;
using Mono.Debugging.Client;

namespace Mono.Debugging.Win32.Utils
{
  /// <summary>How a call found in the IL of the current statement is offered to smart step into.</summary>
  public static class SmartStepIntoUtil
  {
    private static readonly string[] ourHiddenAttributes =
    {
      "System.Diagnostics.DebuggerHiddenAttribute",
      "System.Diagnostics.DebuggerStepThroughAttribute",
      "System.Diagnostics.DebuggerNonUserCodeAttribute"
    };

    /// <summary>
    /// The name shown for the call: accessors as the property or event (<c>Type.Prop</c>),
    /// constructors as <c>new Type</c>, other methods as <c>Type.Method</c>.
    /// </summary>
    public static string GetMethodNameForSmartStepInto(this IMetadataMethod method)
    {
      var typeName = method.DeclaringType?.Name ?? string.Empty;
      var tick = typeName.IndexOf('`');
      if (tick >= 0) typeName = typeName.Substring(0, tick);
      var name = method.Name;
      if (name == ".ctor" || name == ".cctor")
        return "new " + typeName;
      if (method.IsSpecialName)
      {
        foreach (var prefix in new[] {"get_", "set_", "add_", "remove_"})
          if (name.StartsWith(prefix))
            return typeName + "." + name.Substring(prefix.Length);
      }
      return typeName + "." + name;
    }

    /// <summary>Calls into code the debugger steps through are marked hidden.</summary>
    public static CallType ToCallType(this MethodSpecification methodSpec)
    {
      var method = methodSpec.Method;
      if (IsHidden(method.CustomAttributesTypeNames))
        return CallType.Hidden;
      return CallType.Normal;
    }

    private static bool IsHidden(MetadataTypeName[] names) =>
      names != null && names.Any(name => ourHiddenAttributes.Contains(name.FullName.GetText()));
  }
}
