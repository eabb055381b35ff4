/*
 * Decodes variable-length module load records from a stream-read section. The fields are a 64-bit
 * id, the module file, the MVID, the managed PDB signature and build path, and the native PDB
 * signature and build path. They must be read strictly in that order, because the UTF-16 strings
 * make each record's length vary.
 */
using JetBrains.Annotations;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
	public class ModuleSection : EnumerableStreamingSection<ModuleLoad>
	{
		public ModuleSection(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section) : base(lifetime, section)
		{
		}

		protected override ModuleLoad ReadElement(IStreamContentReader reader)
		{
			var moduleId = reader.ReadUInt64();
			var moduleFile = reader.ReadUtf16String();
			var mvId = reader.ReadGuid();
			// The managed signature is stored as a string, whereas the native signature is read as
			// a GUID.
			var managedPdbSignature = reader.ReadUtf16String();
			var managedPdbBuildPath = reader.ReadUtf16String();
			var nativePdbSignature = reader.ReadGuid();
			var nativePdbBuildPath = reader.ReadUtf16String();
			return new ModuleLoad(moduleId, moduleFile, mvId, managedPdbSignature, managedPdbBuildPath, nativePdbSignature, nativePdbBuildPath);
		}
	}
}
