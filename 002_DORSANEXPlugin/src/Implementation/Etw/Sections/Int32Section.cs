/*
 * Exposes a blittable memory-mapped section as an indexable sequence of signed 32-bit integers.
 * MethodOffsetsSection uses it as its flat data section for offsets and colors.
 */
using JetBrains.Annotations;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class Int32Section : IndexableStreamingSection<int>
	{
		public Int32Section(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override int ReadElement(IBlittableContentReader reader)
		{
			return reader.ReadInt32();
		}
	}
}
