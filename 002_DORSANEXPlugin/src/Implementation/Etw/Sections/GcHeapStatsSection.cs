/*
 * Decodes fixed-size heap statistics records in their stored order. Each record holds eight
 * unsigned 64-bit sizes and counts, two 64-bit promoted totals, and three 32-bit generation
 * collection counts.
 */
using JetBrains.Annotations;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	internal class GcHeapStatsSection : IndexableStreamingSection<GcHeapStats>
	{
		public GcHeapStatsSection(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section)
			: base(lifetime, section)
		{
		}

		protected override GcHeapStats ReadElement(IBlittableContentReader reader)
		{
			var totalHeapSize = reader.ReadUInt64();
			var finalizationHeapSize = reader.ReadUInt64();
			var gcHandleCount = reader.ReadUInt64();
			var pinnedObjectCount = reader.ReadUInt64();
			var sinkBlockCount = reader.ReadUInt64();
			var gen0HeapSize = reader.ReadUInt64();
			var gen1HeapSize = reader.ReadUInt64();
			var gen2HeapSize = reader.ReadUInt64();

			// Tuple elements are evaluated left to right, so the first value read becomes
			// totalPromoted and the second becomes the large-object-heap total.
			var (totalPromoted, totalPromotedLargeObjectHeap) = (reader.ReadUInt64(), reader.ReadUInt64());

			var gen0Count = reader.ReadUInt32();
			var gen1Count = reader.ReadUInt32();
			var gen2Count = reader.ReadUInt32();

			// The arguments follow the read order, so a change to the stored layout must update
			// the reads and this call together.
			return new GcHeapStats(totalHeapSize, finalizationHeapSize, gcHandleCount, pinnedObjectCount,
				sinkBlockCount, gen0HeapSize, gen1HeapSize, gen2HeapSize, totalPromoted, totalPromotedLargeObjectHeap,
				gen0Count, gen1Count, gen2Count);
		}
	}
}
