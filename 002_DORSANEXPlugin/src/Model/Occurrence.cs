using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// One occurrence of an issue in a session: what was allocated, where, and how much.
  /// </summary>
  public class Occurrence
  {
    public Occurrence(OccurrenceId id, string allocatedTypeName, MethodNameParts methodNameParts, long totalAmount)
    {
      Id = id;
      AllocatedTypeName = allocatedTypeName;
      MethodNameParts = methodNameParts;
      TotalAmount = totalAmount;
    }

    public OccurrenceId Id { get; }
    public string AllocatedTypeName { get; }
    public MethodNameParts MethodNameParts { get; }
    public long TotalAmount { get; }
  }
}
