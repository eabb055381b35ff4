namespace Mono.Debugging.Client.Events
{
  /// <summary>
  /// A stop on an exception: whether no user code handles it, and whether user code threw it.
  /// </summary>
  public class ExceptionTargetEventArgs : TargetEventArgs
  {
    public ExceptionTargetEventArgs(TargetEventType type, bool isUserUnhandled, bool isThrownInUserCode) : base(type)
    {
      IsUserUnhandled = isUserUnhandled;
      IsThrownInUserCode = isThrownInUserCode;
    }

    public bool IsUserUnhandled { get; }
    public bool IsThrownInUserCode { get; }
  }
}
