/*
 * Reads a session header made of a 32-bit process id and one byte, where any nonzero byte means a
 * 64-bit process.
 */
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Common.Util.MemoryMappedStorage;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class SessionHeaderReader
	{
		public static SessionHeader Read(IBlittableContentReader reader)
		{
			var pid = reader.ReadUInt32();
			var is64 = reader.ReadByte();

			return new SessionHeader((int) pid, is64 != 0);
		}
	}
}
