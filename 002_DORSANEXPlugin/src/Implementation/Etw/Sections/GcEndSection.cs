/*
 * Decodes fixed-size GC end records. Each record is two unsigned 32-bit values, read as number
 * then heap, and the base class serves the resulting GcEnd entries by index.
 */
using JetBrains.Annotations;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class GcEndSection : IndexableStreamingSection<GcEnd>
	{
		public GcEndSection(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override GcEnd ReadElement(IBlittableContentReader reader)
		{
			var number = reader.ReadUInt32();
			var heap = reader.ReadUInt32();
			return new GcEnd(number, heap);
		}
	}
}
