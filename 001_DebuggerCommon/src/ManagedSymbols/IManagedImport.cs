/*
 * Describes one import of a symbol import scope; the alias, target namespace and target type
 * string may each be null.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Access;

namespace Debugger.Common.ManagedSymbols
{
    public interface IManagedImport
    {
        [CanBeNull]
        string Alias { get; }

        [CanBeNull]
        string TargetNamespace { get; }

        [CanBeNull]
        string TargetTypeString { get; }

        MetadataToken TargetTypeToken { get; }
    }
}
