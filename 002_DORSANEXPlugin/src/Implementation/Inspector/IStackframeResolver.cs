/*
 * Maps an instruction pointer address to a resolved stack frame.
 */
using DORSANEX.Plugin.Model;

namespace DORSANEX.Plugin.Implementation.Inspector
{
  public interface IStackframeResolver
  {
    StackFrame Resolve(ulong instructionPointer);
  }
}
