/*
 * Binds a module path to creation of symbol readers for that module, with a per-call flag.
 */
using JetBrains.Annotations;
using JetBrains.Util;

namespace Debugger.Common.ManagedSymbols
{
    public interface IModuleDebugDataProvider
    {
        [NotNull]
        FileSystemPath ModulePath { get; }

        IManagedSymbolReader CreateSymbolReader(bool canGetInfoFromHost);
    }
}
