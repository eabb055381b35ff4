/*
 * Exposes a PDB local variable's name and IL slot index through the managed local variable
 * interface, reading both from the wrapped variable.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;

namespace Debugger.Common.ManagedSymbols.PdbSymbols;

public class ManagedPdbLocalVariable : IManagedLocalVariable
{
  [NotNull]
  private readonly DebugLocalVariable myLocalVariable;

  public ManagedPdbLocalVariable([NotNull] DebugLocalVariable variable)
  {
    myLocalVariable = variable;
  }

  public string Name => myLocalVariable.Name;

  public int IlIndex => myLocalVariable.IlIndex;
}
