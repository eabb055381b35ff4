using Mono.Debugging.Autofac;

// The soft debugger's session components are found by the marked-assemblies providers.
[assembly: DebuggerAssembly]
