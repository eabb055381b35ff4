/*
 * Registered as a Cor debugger session component. It owns one composite Razor path resolver and
 * fills it with per-module embedded-resource resolvers that all share the injected
 * output-assemblies provider. CreateAndAddResolver builds a resolver and registers it in one step.
 * CompositeResolver is the object that answers lookups across every registered module.
 */
using Debugger.Common.MetadataAndPdb;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.ExternalProviders;

namespace Mono.Debugging.Win32.RazorPathResolution
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class RazorFilePathResolverManager : IRazorFilePathResolverManager
  {
    private readonly IOutputAssembliesProvider myOutputAssembliesProvider;
    private readonly CompositeRazorFilePathResolver myCompositeResolver;
    public IRazorFilePathResolver CompositeResolver => myCompositeResolver;

    public RazorFilePathResolverManager(IOutputAssembliesProvider outputAssembliesProvider)
    {
      myOutputAssembliesProvider = outputAssembliesProvider;
      myCompositeResolver = new CompositeRazorFilePathResolver();
    }

    public IRazorFilePathResolver CreateAndAddResolver(DebuggerModuleMetadata assembly)
    {
      var resolver = CreateResolver(assembly);
      AddResolver(resolver);
      return resolver;
    }

    /// <summary>
    /// Creating a resolver does not register it; CompositeResolver does not consult it until it is
    /// passed to AddResolver.
    /// </summary>
    public IRazorFilePathResolver CreateResolver(DebuggerModuleMetadata assembly)
    {
      return new EmbeddedRazorFilePathResolver(assembly, myOutputAssembliesProvider);
    }

    public void AddResolver(IRazorFilePathResolver resolver)
    {
      myCompositeResolver.AddResolver(resolver);
    }
  }
}
