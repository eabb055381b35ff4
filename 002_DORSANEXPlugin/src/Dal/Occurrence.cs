/*
 * An immutable occurrence record that links a suspicion and a session to the allocated type name,
 * a method name-parts id, and a total amount held as a 64-bit integer.
 */
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Dal
{
  public class Occurrence
  {
    public Occurrence(SuspicionId suspicionId, SessionId sessionId, string allocatedTypeName,
      MethodNamePartsId methodNamePartsId, long totalAmount)
    {
      SuspicionId = suspicionId;
      SessionId = sessionId;
      AllocatedTypeName = allocatedTypeName;
      MethodNamePartsId = methodNamePartsId;
      TotalAmount = totalAmount;
    }

    public SuspicionId SuspicionId { get; }
    public SessionId SessionId { get; }
    public string AllocatedTypeName { get; }
    public MethodNamePartsId MethodNamePartsId { get; }
    public long TotalAmount { get; }
  }
}
