/*
 * Serves elements stored as unsigned 32-bit values as ulong, widening each one on read. This lets
 * it stand where an IndexableStreamingSection<ulong> is expected, such as CallStackSection's data
 * section.
 */
using JetBrains.Annotations;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class UInt64FromUint32Section : IndexableStreamingSection<ulong>
	{
		public UInt64FromUint32Section(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override ulong ReadElement(IBlittableContentReader reader)
		{
			return reader.ReadUInt32();
		}
	}
}
