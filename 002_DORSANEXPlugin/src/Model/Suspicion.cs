using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// A candidate issue an inspection found in one session: the allocations of one type on one call
  /// stack, totalled. The id is set once the suspicion is stored.
  /// </summary>
  public class Suspicion
  {
    public Suspicion(IssueType issueType, StackTrace stackTrace, string allocatedTypeName, MethodNameParts methodNameParts,
      long totalAmount)
    {
      IssueType = issueType;
      StackTrace = stackTrace;
      AllocatedTypeName = allocatedTypeName;
      MethodNameParts = methodNameParts;
      TotalAmount = totalAmount;
    }

    public SuspicionId Id { get; set; }
    public IssueType IssueType { get; }
    public StackTrace StackTrace { get; }
    public string AllocatedTypeName { get; }
    public MethodNameParts MethodNameParts { get; }
    public long TotalAmount { get; }

    public override string ToString() => $"{IssueType}: {AllocatedTypeName} {TotalAmount} B at {MethodNameParts?.Fqn}";
  }
}
