// Stand-in for the read-only set interface that later frameworks have and net48's class library lacks.
namespace System.Collections.Generic
{
  public interface IReadOnlySet<T> : IReadOnlyCollection<T>
  {
    bool Contains(T item);
  }
}
