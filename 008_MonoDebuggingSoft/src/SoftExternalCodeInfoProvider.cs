/*
 * Decides for the soft debugger whether a frame or type is the user's own code, using the
 * session's assembly filters, and looks up assembly names through the session's metadata storage.
 */
using Debugger.Common.Utils;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.ExternalProviders;

namespace Mono.Debugging.Soft
{
    [DebuggerSessionComponent(typeof(SoftDebuggerType))]
    public class SoftExternalCodeInfoProvider : ExternalCodeInfoProvider<StackFrame, TypeMirror>
    {
        private readonly SoftDebuggerSession mySession;

        public SoftExternalCodeInfoProvider(IOutputAssembliesProvider outputAssembliesProvider, ILogger logger,
            SoftDebuggerSession session) : base(outputAssembliesProvider, logger)
        {
            mySession = session;
        }

        protected override bool IsJustMyCode(StackFrame frame)
        {
            var assemblyFilters = mySession.AssemblyFilters;
            // A frame counts only if it has a method and a symbol file, and either no filter is
            // set or the filter holds its assembly; a null filter admits everything.
            return frame.Method != null && !DebugPathsUtils.IsNullOrEmpty(frame.GetSymbolUrl()) &&
                   (assemblyFilters == null || assemblyFilters.Contains(frame.Method.DeclaringType.Assembly));
        }

        protected override bool IsJustMyCode(TypeMirror type)
        {
            var assemblyFilters = mySession.AssemblyFilters;
            return assemblyFilters == null || assemblyFilters.Contains(type.Assembly);
        }

        protected override AssemblyNameInfo GetAssemblyInfo(StackFrame frame)
        {
            // Null when the module has no metadata or the metadata has no assembly.
            return mySession.MetadataStorage.GetModuleMetadata(frame.Method.DeclaringType.Module)?.MetadataAssembly
                ?.AssemblyName;
        }

        protected override AssemblyNameInfo GetAssemblyInfo(TypeMirror type)
        {
            return mySession.MetadataStorage.GetModuleMetadata(type.Module)?.MetadataAssembly?.AssemblyName;
        }
    }
}
