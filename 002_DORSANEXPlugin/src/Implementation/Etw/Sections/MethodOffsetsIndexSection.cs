/*
 * Decodes fixed-size index entries for MethodOffsetsSection. Each entry pairs a method id with the
 * exclusive end position of that method's values in the Int32 data section; the end is stored
 * unsigned and cast to long.
 */
using JetBrains.Annotations;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class MethodOffsetsIndexSection : IndexableStreamingSection<MethodOffsetsIndex>
	{
		public MethodOffsetsIndexSection(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override MethodOffsetsIndex ReadElement(IBlittableContentReader reader)
		{
			var methodId = reader.ReadUInt64();
			var lastMethodOffsetsIndex = (long) reader.ReadUInt64();
			return new MethodOffsetsIndex(methodId, lastMethodOffsetsIndex);
		}
	}
}
