namespace JetBrains.Common.Util.Remoting
{
  /// <summary>A value that a snapshot's local and remote sides share.</summary>
  public interface IRemotablePair<out T>
  {
    T Value { get; }
  }

  public sealed class RemotablePair<T> : IRemotablePair<T>
  {
    public RemotablePair(T value)
    {
      Value = value;
    }

    public T Value { get; }
  }
}
