/*
 * Exposes a blittable memory-mapped section as an indexable sequence of unsigned 32-bit integers,
 * one per element.
 */
using JetBrains.Annotations;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class UInt32Section : IndexableStreamingSection<uint>
	{
		public UInt32Section(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override uint ReadElement(IBlittableContentReader reader)
		{
			return reader.ReadUInt32();
		}
	}
}
