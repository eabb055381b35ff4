/*
 * Decodes fixed-size process stop records that hold only an unsigned 32-bit process id. The id is
 * cast to int, and the base section serves the records by index.
 */
using JetBrains.Annotations;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class ProcessStopSection : IndexableStreamingSection<ProcessStop>
	{
		public ProcessStopSection(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override ProcessStop ReadElement(IBlittableContentReader reader)
		{
			var processId = reader.ReadUInt32();
			return new ProcessStop((int) processId);
		}
	}
}
