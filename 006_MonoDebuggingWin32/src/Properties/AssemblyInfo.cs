using Mono.Debugging.Autofac;

// The ICorDebug back end's session and global components are found by the marked-assemblies providers.
[assembly: DebuggerAssembly]
