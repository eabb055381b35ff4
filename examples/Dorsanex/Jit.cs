using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;

namespace Dorsanex.Example
{
  /// <summary>
  /// Plays the JIT: places each method at an address of its own and maps the IL offset of each of its
  /// statements (the sequence points in its PDB) to native code at four native bytes per IL byte. The
  /// address returned is the native start of the given statement (from 1, after the method's opening
  /// brace), or an address inside the method when it is not mapped (a negative statement).
  /// </summary>
  public sealed class Jit
  {
    private readonly EventStreamWriter myStream;
    private readonly MetadataReader myPdb;
    private ulong myNextId = 1;

    public Jit(EventStreamWriter stream, string assemblyPath)
    {
      myStream = stream;
      var pdbPath = System.IO.Path.ChangeExtension(assemblyPath, ".pdb");
      myPdb = MetadataReaderProvider.FromPortablePdbStream(System.IO.File.OpenRead(pdbPath)).GetMetadataReader();
    }

    public ulong Load(ulong moduleId, MethodInfo method, int statement)
    {
      var id = myNextId++;
      var start = 0x7f0000000000UL + id * 0x10000;
      myStream.MethodLoad(id, moduleId, method.MetadataToken, 0x1000, start, method.DeclaringType.FullName, method.Name,
        "(" + string.Join(",", method.GetParameters().Select(p => p.ParameterType.Name)) + ")");
      if (statement < 0)
        return start + 0x10;

      var ilOffsets = myPdb.GetMethodDebugInformation(MetadataTokens.MethodDefinitionHandle(method.MetadataToken))
        .GetSequencePoints().Where(sp => !sp.IsHidden).Select(sp => sp.Offset).ToArray();
      myStream.MethodOffsets(id, ilOffsets, ilOffsets.Select(offset => offset * 4).ToArray());
      return start + (ulong) (ilOffsets[statement] * 4);
    }
  }
}
