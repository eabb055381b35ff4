using JetBrains.Annotations;

namespace Mono.Debugging.Client.ManagedSymbols
{
    public interface IManagedLocalVariable
    {
        [NotNull]
        string Name { get; }

        /// <summary>
        /// Slot index of the local in the method's IL locals signature.
        /// </summary>
        int IlIndex { get; }
    }
}
