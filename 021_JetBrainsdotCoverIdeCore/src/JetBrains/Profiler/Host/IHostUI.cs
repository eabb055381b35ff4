namespace JetBrains.Profiler.Host
{
  /// <summary>
  /// Where the profiler's host shows its questions and messages.
  /// </summary>
  public interface IHostUI
  {
  }
}
