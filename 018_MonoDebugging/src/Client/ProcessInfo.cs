using JetBrains.Annotations;

namespace Mono.Debugging.Client
{
  /// <summary>
  /// A debuggee process by id and name; the id is null where the process is not known by one (a dump).
  /// </summary>
  public class ProcessInfo
  {
    public ProcessInfo(long id, [CanBeNull] string name)
    {
      Id = id;
      Name = name;
    }

    public long? Id { get; protected set; }
    [CanBeNull] public string Name { get; }

    public override string ToString() => $"{Name} ({Id})";
  }
}
