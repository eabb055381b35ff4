/*
 * Stands in as a method's local scope when no real one can be built. It spans offset 0 up to the
 * offset of the method's last sequence point, or stays at 0 if the method has none, and it has no
 * children, variables, parent or import scope.
 */
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using Debugger.Common.ManagedSymbols;

namespace Mono.Debugging.Soft.MdbSymbols;

public class ManagedMdbLocalScopeDummy : IManagedLocalScope
{
  public ManagedMdbLocalScopeDummy([NotNull] IManagedSymbolMethod method)
  {
    Method = method;
  }

  public int StartOffset => 0;

  public int EndOffset
  {
    get
    {
      var lastOrDefault = Method.SequencePoints.LastOrDefault();
      return lastOrDefault?.Offset ?? StartOffset;
    }
  }

  public IManagedLocalScope[] Children => EmptyArray<IManagedLocalScope>.Instance;
  public IManagedLocalVariable[] LocalVariables => EmptyArray<IManagedLocalVariable>.Instance;
  public IManagedSymbolMethod Method { get; }
  public IManagedLocalScope Parent => null;
  public IManagedImportScope ImportScope => null;
}
