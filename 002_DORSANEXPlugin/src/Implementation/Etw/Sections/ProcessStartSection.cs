/*
 * Decodes variable-length process start records. Each record holds the process id and parent
 * process id as unsigned 32-bit values, then the executable image name as a UTF-16 string.
 */
using JetBrains.Annotations;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class ProcessStartSection : EnumerableStreamingSection<ProcessStart>
	{
		public ProcessStartSection(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override ProcessStart ReadElement(IStreamContentReader reader)
		{
			var processId = reader.ReadUInt32();
			var processIdOfParent = reader.ReadUInt32();
			var executableImageName = reader.ReadUtf16String();
			// Both ids are stored as uint and cast to int for ProcessStart.
			return new ProcessStart((int) processId, (int) processIdOfParent, executableImageName);
		}
	}
}
