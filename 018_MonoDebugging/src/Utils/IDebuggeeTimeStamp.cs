namespace Mono.Debugging.Utils
{
  /// <summary>
  /// A number that changes whenever the debuggee may have changed (it ran, or code ran in it), so values read before
  /// can be known to be stale.
  /// </summary>
  public interface IDebuggeeTimeStamp
  {
    int DebuggeeTimestamp { get; }

    /// <summary>Marks every value read so far as stale.</summary>
    void IncrementDebuggeeTimestamp();
  }
}
