/*
 * Metadata helpers for runtime debugging objects: GetMethodInfo only forwards to the class of the
 * same name one namespace up, and GetMetadataToken wraps a module's raw token.
 */
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.UI.Interop;

namespace Mono.Debugging.Win32.Utils
{
  public static class CorMetadataUtil
  {
    [CanBeNull]
    public static MethodSpecification GetMethodInfo([NotNull] this ICorDebugFunction function, [NotNull] CorDebuggerSession session) =>
      Win32.CorMetadataUtil.GetMethodInfo(function, session);

    /// <summary>The module's own metadata token (its Module row).</summary>
    public static MetadataToken GetMetadataToken([NotNull] ICorDebugModule module)
    {
      // A failing HRESULT asserts; the raw token becomes a MetadataToken.
      module.GetToken(out var token).AssertSucceeded("module.GetToken()");
      return new MetadataToken(token);
    }
  }
}
