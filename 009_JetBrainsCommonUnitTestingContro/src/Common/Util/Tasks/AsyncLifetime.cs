using System.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.Common.Util.Tasks
{
  /// <summary>
  /// A named lifetime with a cancellation token that is cancelled when the lifetime ends, for the
  /// asynchronous work bound to it.
  /// </summary>
  public class AsyncLifetime
  {
    private readonly CancellationTokenSource myCancellation = new CancellationTokenSource();

    public AsyncLifetime(Lifetime lifetime, string name)
    {
      Lifetime = lifetime;
      Name = name;
      lifetime.OnTermination(myCancellation.Cancel);
    }

    public Lifetime Lifetime { get; }
    public string Name { get; }
    public CancellationToken Token => myCancellation.Token;
    public bool IsAlive => Lifetime.IsAlive;

    public override string ToString() => Name;
  }
}
