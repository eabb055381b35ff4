using Debugger.Common.MetadataAndPdb;
using JetBrains.Annotations;

namespace Mono.Debugging.Tools
{
  /// <summary>
  /// The metadata read for the debuggee's modules, kept per module for the session.
  /// </summary>
  public interface IMetadataStorage<in TModule>
  {
    /// <summary>Null while the module's metadata isn't (or can't be) read.</summary>
    [CanBeNull] DebuggerModuleMetadata GetModuleMetadata([NotNull] TModule module);
  }
}
