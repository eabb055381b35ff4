// Stand-in for the Roslyn expression evaluator (Microsoft.CodeAnalysis.ExpressionEvaluator): the results and inputs of
// compiling an expression in a method's context - aliases, method debug information (imports, local names, hoisted
// scopes), IL spans - and the helpers that read scopes from a symbol reader.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Debugging;
using Microsoft.CodeAnalysis.PooledObjects;
using Microsoft.DiaSymReader;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;

namespace Microsoft.CodeAnalysis.ExpressionEvaluator
{
  /// <summary>The compiled evaluation: an assembly whose type holds the method that computes the expression.</summary>
  public sealed class CompileResult
  {
    public CompileResult(byte[] assembly, string typeName, string methodName, ReadOnlyCollection<string> formatSpecifiers)
    {
      Assembly = assembly;
      TypeName = typeName;
      MethodName = methodName;
      FormatSpecifiers = formatSpecifiers;
    }

    public byte[] Assembly { get; }
    public string TypeName { get; }
    public string MethodName { get; }
    public ReadOnlyCollection<string> FormatSpecifiers { get; }
  }

  public struct ResultProperties
  {
    public ResultProperties(bool isVoid)
    {
      IsVoid = isVoid;
    }

    public bool IsVoid { get; }
  }

  /// <summary>A name the expression may use for a value the debugger keeps (an object id, a return value).</summary>
  public sealed class Alias
  {
    public Alias(DkmClrAliasKind kind, string name, string fullName, string type, Guid customTypeInfoId, ReadOnlyCollection<byte> customTypeInfo)
    {
      Kind = kind;
      Name = name;
      FullName = fullName;
      Type = type;
      CustomTypeInfoId = customTypeInfoId;
      CustomTypeInfo = customTypeInfo;
    }

    public DkmClrAliasKind Kind { get; }
    public string Name { get; }
    public string FullName { get; }

    /// <summary>The assembly-qualified name of the value's type.</summary>
    public string Type { get; }

    public Guid CustomTypeInfoId { get; }
    public ReadOnlyCollection<byte> CustomTypeInfo { get; }
  }

  /// <summary>Compiles expressions in one context (a method at an IL offset, or a type).</summary>
  public abstract class EvaluationContextBase
  {
    public abstract CompileResult CompileExpression(string expr, DkmEvaluationFlags compilationFlags, ImmutableArray<Alias> aliases,
      DiagnosticBag diagnostics, out ResultProperties resultProperties, object testData);

    public abstract CompileResult CompileExpression(string expr, DkmEvaluationFlags compilationFlags, ImmutableArray<Alias> aliases,
      ImmutableArray<string> additionalImports, DiagnosticBag diagnostics, out ResultProperties resultProperties, object testData);
  }

  public struct HoistedLocalScopeRecord
  {
    public HoistedLocalScopeRecord(int startOffset, int length)
    {
      StartOffset = startOffset;
      Length = length;
    }

    public int StartOffset { get; }
    public int Length { get; }
  }

  public struct ExternAliasRecord
  {
    public ExternAliasRecord(string alias, AssemblyIdentity targetAssembly)
    {
      Alias = alias;
      TargetAssembly = targetAssembly;
    }

    public string Alias { get; }
    public AssemblyIdentity TargetAssembly { get; }
  }

  /// <summary>
  /// What the symbols say about a method at an IL offset: the using groups of its scopes (innermost namespace first),
  /// the names of its local slots and the range of IL offsets the information holds for.
  /// </summary>
  public sealed class MethodDebugInfo<TTypeSymbol, TLocalSymbol>
  {
    public MethodDebugInfo(ImmutableArray<HoistedLocalScopeRecord> hoistedLocalScopeRecords, ImmutableArray<ImmutableArray<ImportRecord>> importRecordGroups,
      ImmutableArray<ExternAliasRecord> externAliasRecords, ImmutableDictionary<int, ImmutableArray<bool>> dynamicLocalMap,
      ImmutableDictionary<int, ImmutableArray<string>> tupleLocalMap, string defaultNamespaceName, ImmutableArray<string> localVariableNames,
      ImmutableArray<TLocalSymbol> localConstants, ILSpan reuseSpan)
    {
      HoistedLocalScopeRecords = hoistedLocalScopeRecords;
      ImportRecordGroups = importRecordGroups;
      ExternAliasRecords = externAliasRecords;
      DynamicLocalMap = dynamicLocalMap;
      TupleLocalMap = tupleLocalMap;
      DefaultNamespaceName = defaultNamespaceName;
      LocalVariableNames = localVariableNames;
      LocalConstants = localConstants;
      ReuseSpan = reuseSpan;
    }

    public ImmutableArray<HoistedLocalScopeRecord> HoistedLocalScopeRecords { get; }
    public ImmutableArray<ImmutableArray<ImportRecord>> ImportRecordGroups { get; }
    public ImmutableArray<ExternAliasRecord> ExternAliasRecords { get; }
    public ImmutableDictionary<int, ImmutableArray<bool>> DynamicLocalMap { get; }
    public ImmutableDictionary<int, ImmutableArray<string>> TupleLocalMap { get; }
    public string DefaultNamespaceName { get; }
    public ImmutableArray<string> LocalVariableNames { get; }
    public ImmutableArray<TLocalSymbol> LocalConstants { get; }
    public ILSpan ReuseSpan { get; }
  }

  /// <summary>A range of IL offsets, the end excluded.</summary>
  public struct ILSpan : IEquatable<ILSpan>
  {
    public static readonly ILSpan MaxValue = new ILSpan(0, uint.MaxValue);

    public ILSpan(uint start, uint end)
    {
      StartOffset = start;
      EndOffsetExclusive = end;
    }

    public uint StartOffset { get; }
    public uint EndOffsetExclusive { get; }
    public bool Contains(int offset) => offset >= StartOffset && offset < EndOffsetExclusive;
    public bool Equals(ILSpan other) => StartOffset == other.StartOffset && EndOffsetExclusive == other.EndOffsetExclusive;
    public override bool Equals(object obj) => obj is ILSpan other && Equals(other);
    public override int GetHashCode() => (int) (StartOffset ^ EndOffsetExclusive);
    public override string ToString() => $"[{StartOffset}, {EndOffsetExclusive})";
  }

  public static class MethodContextReuseConstraints
  {
    /// <summary>
    /// The largest span around the offset that no scope boundary cuts: a compiled context holds for every offset in it.
    /// </summary>
    public static ILSpan CalculateReuseSpan(int ilOffset, ILSpan initialSpan, IEnumerable<ILSpan> scopeSpans)
    {
      var start = initialSpan.StartOffset;
      var end = initialSpan.EndOffsetExclusive;
      var offset = (uint) ilOffset;
      foreach (var scope in scopeSpans)
      {
        if (scope.Contains(ilOffset))
        {
          start = Math.Max(start, scope.StartOffset);
          end = Math.Min(end, scope.EndOffsetExclusive);
        }
        else if (scope.EndOffsetExclusive <= offset)
          start = Math.Max(start, scope.EndOffsetExclusive);
        else if (scope.StartOffset > offset)
          end = Math.Min(end, scope.StartOffset);
      }
      return new ILSpan(start, end);
    }
  }

  public static class PdbHelpers
  {
    /// <summary>
    /// Gathers every scope of the method, and those that contain the offset (outermost first).
    /// </summary>
    public static void GetAllScopes(ISymUnmanagedMethod method, ArrayBuilder<ISymUnmanagedScope> allScopes, ArrayBuilder<ISymUnmanagedScope> containingScopes,
      int offset, bool isScopeEndInclusive)
    {
      var root = method.GetRootScope();
      if (root != null)
        Visit(root, allScopes, containingScopes, offset, isScopeEndInclusive);
    }

    private static void Visit(ISymUnmanagedScope scope, ArrayBuilder<ISymUnmanagedScope> allScopes, ArrayBuilder<ISymUnmanagedScope> containingScopes,
      int offset, bool isScopeEndInclusive)
    {
      allScopes.Add(scope);
      var start = scope.GetStartOffset();
      var end = scope.GetEndOffset();
      if (offset >= start && (isScopeEndInclusive ? offset <= end : offset < end))
        containingScopes.Add(scope);
      foreach (var child in scope.GetChildren())
        Visit(child, allScopes, containingScopes, offset, isScopeEndInclusive);
    }
  }

  public static class MetadataUtilities
  {
    /// <summary>The names of the local slots the scopes declare, by slot; a slot without a name has null.</summary>
    public static ImmutableArray<string> GetLocalNames(ArrayBuilder<ISymUnmanagedScope> scopes)
    {
      var names = new List<string>();
      foreach (var scope in scopes)
      foreach (var local in scope.GetLocals())
      {
        var slot = local.GetSlot();
        while (names.Count <= slot) names.Add(null);
        names[slot] = local.GetName();
      }
      return names.ToImmutableArray();
    }
  }
}
