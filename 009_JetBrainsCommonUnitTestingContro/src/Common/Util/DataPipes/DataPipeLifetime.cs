using JetBrains.Lifetimes;

namespace JetBrains.Common.Util.DataPipes
{
  /// <summary>The lifetime that a snapshot's data pipes live for.</summary>
  public sealed class DataPipeLifetime
  {
    public DataPipeLifetime(Lifetime lifetime)
    {
      Lifetime = lifetime;
    }

    public Lifetime Lifetime { get; }

    public static implicit operator Lifetime(DataPipeLifetime lifetime) => lifetime.Lifetime;
  }
}
