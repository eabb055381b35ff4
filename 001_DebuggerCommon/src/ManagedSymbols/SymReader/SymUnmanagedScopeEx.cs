using System.Collections.Generic;
using JetBrains.Annotations;
using Microsoft.DiaSymReader;

namespace Debugger.Common.ManagedSymbols.SymReader
{
  /// <summary>
  /// Walks of the scope tree of a Windows PDB method (through the unmanaged symbol reader interfaces).
  /// </summary>
  public static class SymUnmanagedScopeEx
  {
    /// <summary>
    /// Every scope of the tree under <paramref name="root"/>, the root first, and those that contain
    /// <paramref name="ilOffset"/> (outermost first) into <paramref name="containingScopes"/>.
    /// </summary>
    public static void GetAllScopes([NotNull] this ISymUnmanagedScope root, [NotNull] List<ISymUnmanagedScope> allScopes,
      [CanBeNull] List<ISymUnmanagedScope> containingScopes, int ilOffset)
    {
      var stack = new Stack<ISymUnmanagedScope>();
      stack.Push(root);
      while (stack.Count > 0)
      {
        var scope = stack.Pop();
        allScopes.Add(scope);
        scope.GetStartOffset(out var start);
        scope.GetEndOffset(out var end);
        if (containingScopes != null && start <= ilOffset && ilOffset < end)
          containingScopes.Add(scope);
        var children = scope.GetChildren();
        for (var i = children.Length - 1; i >= 0; i--)
          stack.Push(children[i]);
      }
    }
  }
}
