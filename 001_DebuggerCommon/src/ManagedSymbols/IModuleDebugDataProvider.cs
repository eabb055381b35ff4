using JetBrains.Annotations;
using JetBrains.Util;

namespace Mono.Debugging.Client.ManagedSymbols
{
    public interface IModuleDebugDataProvider
    {
        [NotNull]
        FileSystemPath ModulePath { get; }

        /// <summary>
        /// Not annotated for null, so treat the result as possibly null.
        /// </summary>
        IManagedSymbolReader CreateSymbolReader(bool canGetInfoFromHost);
    }
}
