/*
 * Holds a composite Razor path resolver and builds resolvers from module metadata.
 * CreateAndAddResolver both creates and registers one, CreateResolver only creates, and
 * AddResolver only registers.
 */
using Debugger.Common.MetadataAndPdb;
using JetBrains.Annotations;

namespace Mono.Debugging.Win32.RazorPathResolution
{
  public interface IRazorFilePathResolverManager
  {
    [NotNull]
    IRazorFilePathResolver CompositeResolver { get; }

    IRazorFilePathResolver CreateAndAddResolver([NotNull] DebuggerModuleMetadata assembly);

    IRazorFilePathResolver CreateResolver([NotNull] DebuggerModuleMetadata assembly);

    void AddResolver([NotNull] IRazorFilePathResolver resolver);
  }
}
