/*
 * Decodes allocation tick records from a stream-read section. Entries vary in length because each
 * holds a UTF-16 type name and pointer-sized fields.
 */
using JetBrains.Annotations;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage.Util;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class AllocationTickSection : EnumerableStreamingSection<AllocationTick>
	{
		private readonly SimpleContentPointerReader myPointerReader;

		public AllocationTickSection(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section)
			: base(lifetime, section)
		{
			// Built over the same section so that pointer-sized fields use the width that section
			// describes.
			myPointerReader = new SimpleContentPointerReader(section);
		}

		protected override AllocationTick ReadElement(IStreamContentReader reader)
		{
			// Fields must be read in exactly this order, because each read advances the stream.
			var allocationAmount = reader.ReadUInt32();
			var allocationKind = reader.ReadUInt32();
			var allocationAmount64 = reader.ReadUInt64();
			var typeId = myPointerReader.Read(reader);
			var typeName = reader.ReadUtf16String();
			var heapIndex = reader.ReadUInt32();
			var address = myPointerReader.Read(reader);
			// The record keeps the 64-bit amount, cast to long; the 32-bit amount is read only to
			// advance the reader.
			return new AllocationTick((long) allocationAmount64, allocationKind, typeId, typeName, heapIndex, address);
		}
	}
}
