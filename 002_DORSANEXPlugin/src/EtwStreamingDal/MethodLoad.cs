/*
 * Describes one loaded method: its id, owning module id, token, code size and start address, and
 * the text of its namespace and type, its name and its signature. MethodSection builds it by
 * reading the fields in exactly this constructor order.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class MethodLoad
  {
    public MethodLoad(ulong id, ulong moduleId, uint token, uint size, ulong startAddress, string namespaceAndType,
      string name, string signature)
    {
      Id = id;
      ModuleId = moduleId;
      Token = token;
      Size = size;
      StartAddress = startAddress;
      NamespaceAndType = namespaceAndType;
      Name = name;
      Signature = signature;
    }

    public ulong Id { get; }
    public ulong ModuleId { get; }
    public uint Token { get; }
    public uint Size { get; }
    public ulong StartAddress { get; }
    public string NamespaceAndType { get; }
    public string Name { get; }
    public string Signature { get; }
  }
}
