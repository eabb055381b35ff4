/*
 * Process info that also carries a runtime description given at construction.
 */
namespace Mono.Debugging.Client
{
  public class ClrProcessInfo : ProcessInfo
  {
    public string Runtime { get; }

    public ClrProcessInfo(long id, string name, string runtime) 
      : base(id, name)
    {
      Runtime = runtime;
    }
  }
}
