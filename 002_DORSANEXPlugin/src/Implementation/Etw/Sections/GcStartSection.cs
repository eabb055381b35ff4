/*
 * Decodes fixed-size GC start records as five unsigned 32-bit values. They are read as number,
 * reason, depth, type and heap, and passed unchanged to GcStart.
 */
using JetBrains.Annotations;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class GcStartSection : IndexableStreamingSection<GcStart>
	{
		public GcStartSection(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override GcStart ReadElement(IBlittableContentReader reader)
		{
			var number = reader.ReadUInt32();
			var reason = reader.ReadUInt32();
			var depth = reader.ReadUInt32();
			var type = reader.ReadUInt32();
			var heap = reader.ReadUInt32();
			return new GcStart(number, reason, depth, type, heap);
		}
	}
}
