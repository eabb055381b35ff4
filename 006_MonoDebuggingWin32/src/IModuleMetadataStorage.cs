/*
 * Per-module metadata storage that extends the generic storage with a metadata lookup that may
 * return null, a method table per module, and the extension method namespaces of an app domain.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Reader.API;
using Mono.Debugging.Tools;

namespace Mono.Debugging.Win32
{
  public interface IModuleMetadataStorage : IMetadataStorage<ICorDebugModule>
  {
    [CanBeNull]
    IMetadataAssemblyInternals GetMetadataForModule(ICorDebugModule module);

    MethodTable GetMethodTableForModule(ICorDebugModule module);

    ISet<string> GetExtensionMethodNamespacesForAppDomain(ICorDebugAppDomain appDomain);
  }
}
