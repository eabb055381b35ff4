/*
 * Reads one byte from a memory-mapped section's header through ReadHeader and returns it as the
 * pointer-size value.
 */
using JetBrains.Annotations;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;

namespace DORSANEX.Plugin.Implementation.Etw
{
	public static class PointerSizeHeader
	{
		public static byte ReadPointerSizeHeader([NotNull] this IReadonlyMemoryMappedSection section)
		{
			return section.ReadHeader(r => r.ReadByte());
		}
	}
}
