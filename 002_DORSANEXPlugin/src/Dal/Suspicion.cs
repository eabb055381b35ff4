/*
 * An immutable suspicion record that ties a session and a stack trace to an issue type, a type
 * name, a method name-parts id and a 64-bit total amount.
 */
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Dal
{
  public class Suspicion
  {
    public Suspicion(SessionId sessionId, StackTraceId stackTraceId, IssueType type, string typeName,
      MethodNamePartsId methodNamePartsId,
      long totalAmount)
    {
      SessionId = sessionId;
      StackTraceId = stackTraceId;
      Type = type;
      TypeName = typeName;
      TotalAmount = totalAmount;
      MethodNamePartsId = methodNamePartsId;
    }

    public SessionId SessionId { get; }
    public StackTraceId StackTraceId { get; }
    public IssueType Type { get; }
    public string TypeName { get; }
    public MethodNamePartsId MethodNamePartsId { get; }
    public long TotalAmount { get; }
  }
}
