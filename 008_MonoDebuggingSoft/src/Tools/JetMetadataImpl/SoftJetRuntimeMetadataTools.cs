/*
 * Resolves metadata and symbol information for an evaluation frame's method and for the core
 * library. Each lookup goes from the method to its declaring type's module, then to that module's
 * assembly internals in the metadata storage. When the storage has no metadata for the module, the
 * result is null or an empty set, not an error. Imports come from the module's symbol reader by
 * method token and are resolved against those internals.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Debugger.Common.ManagedSymbols;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Soft.Metadata;
using Mono.Debugging.Soft.Utils;
using Mono.Debugging.Tools;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Soft.Tools.JetMetadataImpl
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftJetRuntimeMetadataTools : SoftRuntimeMetadataTools, IRuntimeMetadataTools<SoftEvaluationContext, TypeMirror, Value, IMetadataMethod>, IRuntimeMetadataTools<SoftEvaluationContext, TypeMirror, Value>
  {
    private readonly SoftMetadataStorage myMetadataStorage;

    public SoftJetRuntimeMetadataTools([NotNull] SoftDebuggerAppDomainsInfo.SoftDebuggerAppDomainsManager appDomainsManager, SoftMetadataStorage metadataStorage)
      : base(appDomainsManager)
    {
      myMetadataStorage = metadataStorage;
    }

    public IMetadataMethod GetCurrentMetadataMethod(SoftEvaluationContext context)
    {
      var method = context.Frame.Method;
      var module = method.DeclaringType.Module;
      // A null at any link of the chain makes the result null.
      var assemblyMetadata = myMetadataStorage.GetModuleMetadata(module)?.MetadataAssembly?.Internals;
      if (assemblyMetadata == null)
        return null;

      // The runtime token is reinterpreted as a metadata token; a token unknown to the internals
      // yields null.
      var methodToken = (MetadataToken) method.MetadataToken;
      return assemblyMetadata.GetMethodFromToken(methodToken)?.Method;
    }

    public override ISet<global::Debugger.Common.ManagedSymbols.IManagedImport> GetAvailableImports(SoftEvaluationContext context)
    {
      var frameMethodToken = (uint) context.Frame.Method.MetadataToken;
      var assembly = context.Frame.Method.DeclaringType.Module;
      var appDomainsManager = AppDomainsManager;
      var moduleInfo = appDomainsManager.GetOrCreateModuleInfo(assembly);
      var methodSymbol = moduleInfo.Reader?.GetMethod(frameMethodToken);
      var internalAssembly = myMetadataStorage.GetModuleMetadata(assembly)?.MetadataAssembly?.Internals;
      
      // Missing internals give an empty set even when a method symbol exists, since imports are
      // resolved against them.
      if (internalAssembly == null)
        return EmptySet<global::Debugger.Common.ManagedSymbols.IManagedImport>.Instance;

      return methodSymbol?
        .GetAvailableImports(internalAssembly) ?? EmptySet<global::Debugger.Common.ManagedSymbols.IManagedImport>.Instance;
    }

    public override ISet<string> GetNamespacesFromCorLib(SoftEvaluationContext context)
    {
      // With no core library module known, the result is an empty set.
      var corLibModuleInfo = AppDomainsInfoUtil.GetCorLibModule<AppDomainMirror, AssemblyMirror, ModuleMirror>(AppDomainsManager);
      if (corLibModuleInfo == null)
        return EmptySet<string>.Instance;
      var assembly = corLibModuleInfo.Module;
      var metadata = myMetadataStorage.GetModuleMetadata(assembly)?.MetadataAssembly?.Internals;
      
      // Namespace names of every type are gathered into a set, so each appears once; missing
      // metadata gives an empty set.
      return (ISet<string>) metadata?.GetTypes().Select(x => x.NamespaceName).ToSet() ?? EmptySet<string>.Instance;
    }
  }
}
