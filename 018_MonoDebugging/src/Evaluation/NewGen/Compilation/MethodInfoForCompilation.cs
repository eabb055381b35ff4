using System.Collections.Generic;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using JetBrains.Annotations;

namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
  /// <summary>
  /// The method an expression is compiled in: its module, token and version, the IL offset the frame is at, its
  /// symbols (for local names and imports) and the user's named objects.
  /// </summary>
  public class MethodInfoForCompilation
  {
    public MethodInfoForCompilation([NotNull] DebuggerModuleMetadata module, int methodToken, int ilOffset, int? localSigToken = null,
      [CanBeNull] IManagedSymbolMethod methodSymbols = null, [CanBeNull] IManagedSymbolReader symbolReader = null,
      [CanBeNull] IReadOnlyList<UserObject> userObjects = null, int methodVersion = 1)
    {
      Module = module;
      MethodToken = methodToken;
      ILOffset = ilOffset;
      LocalSigToken = localSigToken;
      SymbolMethod = methodSymbols;
      SymbolReader = symbolReader;
      UserObjects = userObjects ?? new UserObject[0];
      MethodVersion = methodVersion;
    }

    [NotNull] public DebuggerModuleMetadata Module { get; }
    public int MethodToken { get; }
    public int ILOffset { get; }

    /// <summary>The token of the method's local signature; null to read it from the method's body.</summary>
    public int? LocalSigToken { get; }

    [CanBeNull] public IManagedSymbolMethod SymbolMethod { get; }
    [CanBeNull] public IManagedSymbolReader SymbolReader { get; }
    [NotNull] public IReadOnlyList<UserObject> UserObjects { get; }
    public int MethodVersion { get; }
  }

  /// <summary>The type a display string is compiled in.</summary>
  public class TypeInfoForCompilation
  {
    public TypeInfoForCompilation([NotNull] DebuggerModuleMetadata module, int typeToken)
    {
      Module = module;
      TypeToken = typeToken;
    }

    [NotNull] public DebuggerModuleMetadata Module { get; }
    public int TypeToken { get; }
  }
}
