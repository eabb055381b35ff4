/*
 * Answers metadata questions for the current stack frame during a CLR debugging session. Locals
 * and parameters are delegated to the session's adapter. The current method and the imports come
 * from the module of the frame's function, resolved through the app-domain manager into metadata
 * and symbol readers. Corlib namespaces are collected from corlib's metadata types. Missing
 * metadata or symbols gives a null or empty result rather than an exception.
 */
using JetBrains.Diagnostics;
using System.Collections.Generic;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Tools;
using Mono.Debugging.Win32.CorAppDomainsInfo;
using Mono.Debugging.Autofac;
using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Debugger.Common.Utils;
using Mono.Debugging.Utils;
using System.Linq;

namespace Mono.Debugging.Win32.Metadata
{
    /// <summary>
    /// Registered as a session component for the CLR debugger type. The constructor receives the
    /// app-domain manager and the metadata storage from that registration.
    /// </summary>
    [DebuggerSessionComponent(typeof(CorDebuggerType))]
    public class CorRuntimeMetadataTools : IRuntimeMetadataTools<CorEvaluationContext, ICorDebugType, ICorValue, IMetadataMethod>, IRuntimeMetadataTools<CorEvaluationContext, ICorDebugType, ICorValue>
    {
        private readonly CorAppDomainsManager myAppDomainsManager;
        private readonly IModuleMetadataStorage myMetadataStorage;

        public CorRuntimeMetadataTools(
            [NotNull] CorAppDomainsManager appDomainsManager,
            [NotNull] IModuleMetadataStorage metadataStorage
        )
        {
            myAppDomainsManager = appDomainsManager;
            myMetadataStorage = metadataStorage;
        }

        public IEnumerable<ValueReference<CorEvaluationContext, ICorDebugType, ICorValue>> GetLocals(CorEvaluationContext context)
        {
            return context.Session.Adapter.GetLocalVariables(context);
        }

        public IEnumerable<ValueReference<CorEvaluationContext, ICorDebugType, ICorValue>> GetParameters(CorEvaluationContext context)
        {
            return context.Session.Adapter.GetParameters(context);
        }

        public IMetadataMethod GetCurrentMetadataMethod(CorEvaluationContext context)
        {
            // The method token of the frame's function is mapped through its module's metadata
            // assembly.
            var corFunction = context.Function;
            var token = corFunction.GetToken();
            var corModule = corFunction.GetModule();
            // Uses the session's own app-domain manager here, not the injected field.
            var corMethod = context.Session.AppDomainsManager.GetOrCreateModuleInfo(corModule);
            // Any missing link in the chain (metadata, assembly, internals or the token lookup)
            // makes the result null.
            return corMethod.Metadata?.MetadataAssembly?.Internals?.GetMethodFromToken((MetadataToken) token)?.Method;
        }

        public ISet<IManagedImport> GetAvailableImports(CorEvaluationContext context)
        {
            var token = context.Function.GetToken();
            var corModule = context.Function.GetModule();
            var corMethod = myAppDomainsManager.GetOrCreateModuleInfo(corModule);
            var symbolsReader = corMethod.Reader;
            var symbolMethod = symbolsReader?.GetMethod(token);
            // Without a symbol reader or method symbols there is nothing to report, so an empty
            // set is returned.
            if (symbolMethod == null)
                return EmptySet<IManagedImport>.Instance;

            var assembly = corMethod.Metadata?.MetadataAssembly?.Internals;
            // With assembly metadata, imports are resolved against it. Without it, the symbols'
            // raw import list is returned.
            return assembly == null ? symbolMethod.GetImports() : symbolMethod.GetAvailableImports(assembly);
        }

        public ISet<string> GetNamespacesFromCorLib(CorEvaluationContext context)
        {
            var corLibAssembly = AppDomainsInfoUtil.GetCorLibModule(myAppDomainsManager);
            var metadataAssembly = corLibAssembly?.Metadata?.MetadataAssembly;
            // ToSet removes duplicate namespaces across types. If corlib or its metadata is
            // unavailable, an empty set is returned.
            return (ISet<string>) metadataAssembly?.GetTypes().Select(x => x.NamespaceName).ToSet() ?? EmptySet<string>.Instance;
        }
    }
}
