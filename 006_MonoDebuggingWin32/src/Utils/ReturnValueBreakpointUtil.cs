/*
 * Produces a display name and a short name for the method whose return value a breakpoint reports,
 * using the assembly's metadata to resolve the token.
 */
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using Mono.Debugging.Win32.Steppers.Impl;

namespace Mono.Debugging.Win32.Utils
{
  public static class ReturnValueBreakpointUtil
  {
    public static (string, string) GetFunctionAndShortName(
      this ReturnValueBreakpoint retValBreakpoint, IMetadataAssemblyInternals metadata)
    {
      if (metadata == null)
      {
        return ("", "");
      }

      // A zero function token is shown as an indirect call with no short name.
      if (retValBreakpoint.FunctionToken == 0)
      {
        return ("<indirect call>", "");
      }

      var token = new MetadataToken(retValBreakpoint.FunctionToken);
      // A generic method instantiation token is replaced by the token of the method it
      // instantiates before the lookup.
      if (token.IsMethodSpec)
      {
        token = metadata.MetadataAccess.GetMethodSpecProperties(token).Method;
      }

      var methodInfo = metadata.GetMethodFromToken(token);
      if (methodInfo == null)
      {
        return ("", "");
      }

      string functionName, shortName;
      // Property accessors are shown as Type.Property without parentheses, and the short name is
      // always the getter's name, even when the accessor is a setter.
      var property = methodInfo.Method.GetPropertyFromAccessor();
      if (property != null)
      {
        functionName = $"{property.DeclaringType.ShortNameWithTypeParameters()}.{property.Name}";
        shortName = property.Getter.Name;
      }
      else
      {
        // Ordinary methods are shown as Type.Method() with empty parentheses whatever their
        // parameters.
        functionName = $"{methodInfo.Method.DeclaringType.ShortNameWithTypeParameters()}.{methodInfo.Method.Name}()";
        shortName = methodInfo.Method.Name;
      }

      return (functionName, shortName);
    }
  }
}
