/*
 * Extends a module debug data provider with method and document lookups, each taking
 * canGetInfoFromHost and possibly returning null, and with a way to add ExtendedDebugData.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using Debugger.Common.PathResolution;
using JetBrains.Util;

namespace Debugger.Common.ManagedSymbols
{
    public interface IModuleDebugDataProviderInternal : IModuleDebugDataProvider
    {
        [CanBeNull]
        IManagedSymbolMethod GetMethod(uint token, bool canGetInfoFromHost);

        [CanBeNull]
        IManagedSymbolDocument GetDocument(IUserDebugPath url, bool canGetInfoFromHost);

        void AddDebugData([NotNull] ExtendedDebugData data);
    }
}
