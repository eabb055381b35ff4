/*
 * Exposes a blittable memory-mapped section as an indexable sequence of signed 64-bit integers.
 * CallStackSection uses it as its index of exclusive end positions.
 */
using JetBrains.Annotations;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class Int64Section : IndexableStreamingSection<long>
	{
		public Int64Section(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override long ReadElement(IBlittableContentReader reader)
		{
			return reader.ReadInt64();
		}
	}
}
