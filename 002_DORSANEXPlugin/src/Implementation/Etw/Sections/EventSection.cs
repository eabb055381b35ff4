/*
 * Decodes fixed-size event records from a blittable section. Each record is an unsigned 64-bit
 * address followed by one byte that is cast to EventType.
 */
using JetBrains.Annotations;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class EventSection : IndexableStreamingSection<Event>
	{
		public EventSection(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override Event ReadElement(IBlittableContentReader reader)
		{
			var address = reader.ReadUInt64();
			// The cast does no range check, so a byte value with no named member is passed through
			// as is.
			var eventType = (EventType) reader.ReadByte();
			return new Event(address, eventType);
		}
	}
}
