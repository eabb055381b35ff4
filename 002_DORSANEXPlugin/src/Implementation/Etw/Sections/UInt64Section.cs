/*
 * Exposes a blittable memory-mapped section as an indexable sequence of unsigned 64-bit integers,
 * one per element.
 */
using JetBrains.Annotations;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class UInt64Section : IndexableStreamingSection<ulong>
	{
		public UInt64Section(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override ulong ReadElement(IBlittableContentReader reader)
		{
			return reader.ReadUInt64();
		}
	}
}
