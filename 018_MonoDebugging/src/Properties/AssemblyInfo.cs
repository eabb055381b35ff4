using Mono.Debugging.Autofac;

// The core's own session and global components (value presenter, expression compiler, IL evaluator, path
// resolvers, binding redirects, ...) are found by the marked-assemblies providers.
[assembly: DebuggerAssembly]
