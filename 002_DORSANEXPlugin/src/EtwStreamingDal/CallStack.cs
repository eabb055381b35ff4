/*
 * Wraps a captured stack as an array of addresses, which is stored as the caller passed it.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class CallStack
  {
    public CallStack(ulong[] stack)
    {
      Stack = stack;
    }

    public ulong[] Stack { get; }
  }
}
