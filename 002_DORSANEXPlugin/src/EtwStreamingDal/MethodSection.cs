/*
 * Decodes method load records from a read-only memory-mapped section. The streaming base class
 * handles enumeration, and this type supplies only the layout of one record.
 */
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class MethodSection : EnumerableStreamingSection<MethodLoad>
  {
    public MethodSection(Lifetime lifetime, IReadonlyMemoryMappedSection section) : base(lifetime, section)
    {
    }
    
    /// <summary>
    /// The reads must follow the writer's layout exactly: two 64-bit ids, a 32-bit token and size,
    /// a 64-bit start address, then three UTF-16 strings. Any change shifts every later read.
    /// </summary>
    protected override MethodLoad ReadElement(IStreamContentReader reader)
    {
      var id = reader.ReadUInt64();
      var moduleId = reader.ReadUInt64();
      var token = reader.ReadUInt32();
      var size = reader.ReadUInt32();
      var startAddress = reader.ReadUInt64();
      var namespaceAndType = reader.ReadUtf16String();
      var name = reader.ReadUtf16String();
      var signature = reader.ReadUtf16String();
      return new MethodLoad(id, moduleId, token, size, startAddress, namespaceAndType, name, signature);
    }
  }
}
