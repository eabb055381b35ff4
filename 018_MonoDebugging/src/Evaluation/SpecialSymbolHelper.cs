using System;
using JetBrains.Annotations;

namespace Mono.Debugging.Evaluation
{
  /// <summary>
  /// Tells the compiler-generated names of C# (and the older compiler's CS$ names) apart from the user's: closure
  /// and state machine classes, their "this" and closure reference fields, hoisted locals ("&lt;x&gt;5__2", whose
  /// number indexes the method's hoisted local scopes), backing fields and temporaries. The back end reads the
  /// names and the scopes.
  /// </summary>
  public abstract class SpecialSymbolHelper<TContext, TType, TField, TLocal> : ISpecialSymbolHelper<TContext, TType, TField, TLocal>
    where TContext : EvaluationContext
  {
    public abstract string GetTypeName(TType type);
    public abstract string GetFieldName(TField field);
    public abstract string GetLocalName(TLocal local);
    public abstract bool IsPublicType(TType type);

    /// <summary>Whether the hoisted local scope with this index (0-based) holds the frame's IL offset.</summary>
    protected abstract bool FieldScopeMatchesCurrentIP([NotNull] TContext ctx, int fieldScopeIndex0Based);

    public bool IsClosureReferenceField(TField field) => IsClosureReferenceName(GetFieldName(field));

    public bool IsClosureReferenceLocal(TLocal local) => IsClosureReferenceName(GetLocalName(local));

    public bool IsCompilerGeneratedBackingField(TField field)
    {
      var name = GetFieldName(field);
      return name != null && name.StartsWith("<", StringComparison.Ordinal) && name.EndsWith(">k__BackingField", StringComparison.Ordinal);
    }

    public bool IsGeneratedTemporaryLocal(TLocal local)
    {
      var name = GetLocalName(local);
      return string.IsNullOrEmpty(name) || name.StartsWith("CS$", StringComparison.Ordinal) || name.StartsWith("VB$", StringComparison.Ordinal) ||
             name.StartsWith("<>", StringComparison.Ordinal) || name.StartsWith("$VB$", StringComparison.Ordinal);
    }

    public bool IsGeneratedType(TType type)
    {
      var name = GetTypeName(type);
      return name != null && (name.StartsWith("<", StringComparison.Ordinal) || name.Contains("<>") || name.StartsWith("_Closure$", StringComparison.Ordinal));
    }

    public bool IsHoistedThisReference(TField field)
    {
      var name = GetFieldName(field);
      return name == "<>4__this" || name == "CS$<>4__this" || name == "$VB$Me";
    }

    /// <summary>"&lt;Run&gt;d__3" gives "Run" (the method the class was made for); null for "&lt;&gt;c__DisplayClass0_0".</summary>
    public string GetNameFromGeneratedType(TType type)
    {
      var name = GetTypeName(type);
      if (name == null || !name.StartsWith("<", StringComparison.Ordinal)) return null;
      var close = name.IndexOf('>');
      return close > 1 ? name.Substring(1, close - 1) : null;
    }

    public bool GetHoistedLocalFieldName(TField field, TContext ctx, out string localName)
    {
      localName = null;
      var name = GetFieldName(field);
      if (string.IsNullOrEmpty(name) || name.StartsWith("<>", StringComparison.Ordinal) || name.StartsWith("CS$", StringComparison.Ordinal))
        return false;

      if (!name.StartsWith("<", StringComparison.Ordinal))
      {
        // A captured local or parameter keeps its own name.
        localName = name;
        return true;
      }

      var close = name.IndexOf('>');
      if (close < 2 || close + 1 >= name.Length || name[close + 1] != '5')
        return false;
      localName = name.Substring(1, close - 1);

      // "<x>5__2": the slot number, 1-based, indexes the hoisted local scopes.
      var separator = name.IndexOf("__", close, StringComparison.Ordinal);
      if (separator > 0 && int.TryParse(name.Substring(separator + 2), out var slot) && slot > 0 &&
          !FieldScopeMatchesCurrentIP(ctx, slot - 1))
      {
        localName = null;
        return false;
      }
      return true;
    }

    private static bool IsClosureReferenceName(string name) =>
      name != null && (name.StartsWith("<>8__locals", StringComparison.Ordinal) || name.StartsWith("CS$<>8__locals", StringComparison.Ordinal) ||
                       name.StartsWith("$VB$NonLocal_", StringComparison.Ordinal));
  }
}
