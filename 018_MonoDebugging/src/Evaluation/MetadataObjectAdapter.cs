/*
 * Locates "this" and the user's locals for a paused frame when the compiler has moved them into a
 * generated class. The back end supplies hooks for the current method, its declaring type, the
 * physical "this", metadata types and fields. Starting from the physical "this", the class walks
 * closure-reference fields recursively, bounded by MaxClosureDepth. It stops at the first
 * hoisted-this field, or collects fields that map to local names. References are built through the
 * value reference factory, reading each field from the closure object that owns it.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Client;

namespace Mono.Debugging.Evaluation
{
  /// <summary>
  /// Finds "this" and the user's locals of a paused method, also when the compiler moved them into a closure or
  /// state machine class: "this" is then a hoisted field (&lt;&gt;4__this), locals are fields named after them, and
  /// closures may nest through fields that reference the outer closure. The back end reads its frames and metadata.
  /// </summary>
  public abstract class MetadataObjectAdapter<TContext, TType, TValue, TMetaType, TMetaMethod, TMetaField, TMetaParameter, TMetaLocal>
    : IMetadataObjectAdapter<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    /// <summary>Closures of closures are followed this deep at most.</summary>
    private const int MaxClosureDepth = 16;

    protected MetadataObjectAdapter([NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter,
      [NotNull] IValueReferenceFactory<TContext, TType, TValue, TMetaField> valueReferenceFactory,
      [NotNull] ISpecialSymbolHelper<TContext, TMetaType, TMetaField, TMetaLocal> specialSymbolHelper,
      [NotNull] ILogger logger)
    {
      Adapter = adapter;
      ValueReferenceFactory = valueReferenceFactory;
      SpecialSymbolHelper = specialSymbolHelper;
      Logger = logger;
    }

    protected IObjectValueAdaptor<TContext, TType, TValue> Adapter { get; }
    protected IValueReferenceFactory<TContext, TType, TValue, TMetaField> ValueReferenceFactory { get; }
    protected ISpecialSymbolHelper<TContext, TMetaType, TMetaField, TMetaLocal> SpecialSymbolHelper { get; }
    protected ILogger Logger { get; }

    [CanBeNull] protected abstract TMetaMethod GetCurrentMethod([NotNull] TContext context);
    [CanBeNull] protected abstract TMetaType GetDeclaringType([NotNull] TMetaMethod method);
    protected abstract bool IsStatic([NotNull] TMetaMethod method);
    /// <summary>
    /// This is only called through GetPhysicalThis, after the current method is known and has been
    /// found to be an instance method.
    /// </summary>
    [CanBeNull] protected abstract TValue GetPhysicalThisImpl([NotNull] TContext ctx);
    [CanBeNull] protected abstract TMetaType ToMetadataType([NotNull] TContext context, [NotNull] TType type);
    /// <summary>
    /// The result is iterated directly by both closure walks, so it must never be null; a type with
    /// no fields gives an empty collection.
    /// </summary>
    [NotNull] protected abstract IReadOnlyCollection<TMetaField> GetFields([NotNull] TMetaType type);

    public abstract string GetInstantiationNameForBaseType(TContext ctx, TType type, string typeFqnToSearch);

    /// <summary>
    /// This is false when the back end cannot name the current method or its declaring type. It is
    /// true only when the declaring type is one the symbol helper marks as compiler-generated.
    /// </summary>
    public bool InGeneratedClosureOrIteratorType(TContext ctx)
    {
      var method = GetCurrentMethod(ctx);
      if (method == null) return false;
      var type = GetDeclaringType(method);
      return type != null && SpecialSymbolHelper.IsGeneratedType(type);
    }

    public TValue GetPhysicalThis(TContext ctx)
    {
      var method = GetCurrentMethod(ctx);
      // Static or unknown methods have no "this", so the back end hook is never asked for one.
      if (method == null || IsStatic(method)) return null;
      return GetPhysicalThisImpl(ctx);
    }

    public ValueReference<TContext, TType, TValue> GetPhysicalThisReference(TContext context)
    {
      var thisValue = GetPhysicalThis(context);
      return thisValue == null ? null : ValueReferenceFactory.CreateThisReference(Adapter, context, thisValue);
    }

    public ValueReference<TContext, TType, TValue> GetHoistedThisReference(TContext ctx)
    {
      var thisValue = GetPhysicalThis(ctx);
      // A null "this" value has no type to inspect, so the hoisted-this search is skipped
      // entirely.
      if (thisValue == null || Adapter.IsNull(ctx, thisValue)) return null;
      return GetHoistedThisReference(ctx, Adapter.GetValueType(ctx, thisValue), thisValue);
    }

    public ValueReference<TContext, TType, TValue> GetHoistedThisReference(TContext cx, TType type, TValue val) =>
      FindHoistedThis(cx, type, val, 0);

    /// <summary>
    /// The walk is depth-first, starting at depth 0, and gives up past depth 16, so at most 17
    /// nested closures are examined. A hoisted-this field on the current type wins at once.
    /// Otherwise each non-null closure-reference field is followed in field order, and the first
    /// hit is returned. For example, with a lambda inside a lambda, the inner closure has no this
    /// field. Its link to the outer closure is followed at depth 1, and the outer closure's this
    /// field is returned.
    /// </summary>
    private ValueReference<TContext, TType, TValue> FindHoistedThis(TContext ctx, TType type, TValue val, int depth)
    {
      if (depth > MaxClosureDepth || type == null || val == null) return null;
      var metaType = ToMetadataType(ctx, type);
      if (metaType == null) return null;
      var fields = GetFields(metaType);
      foreach (var field in fields.Where(SpecialSymbolHelper.IsHoistedThisReference))
        return ValueReferenceFactory.CreateFieldReference(ctx, field, val, type, ObjectValueFlags.Literal | ObjectValueFlags.ReadOnly, "this");

      foreach (var field in fields.Where(SpecialSymbolHelper.IsClosureReferenceField))
      {
        var closure = ValueReferenceFactory.CreateFieldReference(ctx, field, val, type, ObjectValueFlags.Field);
        var closureValue = closure?.Value;
        if (closureValue == null || Adapter.IsNull(ctx, closureValue)) continue;
        var found = FindHoistedThis(ctx, Adapter.GetValueType(ctx, closureValue), closureValue, depth + 1);
        if (found != null) return found;
      }
      return null;
    }

    public IEnumerable<ValueReference<TContext, TType, TValue>> GetHoistedLocalVariables(TContext ctx, ValueReference<TContext, TType, TValue> vthis)
    {
      // A missing or null "this" yields an empty sequence rather than null, so callers can always
      // enumerate the result.
      if (vthis == null) return Enumerable.Empty<ValueReference<TContext, TType, TValue>>();
      var value = vthis.Value;
      if (value == null || Adapter.IsNull(ctx, value)) return Enumerable.Empty<ValueReference<TContext, TType, TValue>>();
      var result = new List<ValueReference<TContext, TType, TValue>>();
      CollectHoistedLocals(ctx, Adapter.GetValueType(ctx, value), value, result, new HashSet<string>(), 0);
      return result;
    }

    /// <summary>
    /// The result list and seenNames are shared by the whole recursion, so each local name
    /// contributes at most one reference: the first one reached in field order.
    /// </summary>
    private void CollectHoistedLocals(TContext ctx, TType type, TValue owner, List<ValueReference<TContext, TType, TValue>> result,
      HashSet<string> seenNames, int depth)
    {
      if (depth > MaxClosureDepth || type == null) return;
      var metaType = ToMetadataType(ctx, type);
      if (metaType == null) return;
      foreach (var field in GetFields(metaType))
      {
        // The hoisted this field is not a user local; it is offered separately through
        // GetHoistedThisReference.
        if (SpecialSymbolHelper.IsHoistedThisReference(field))
          continue;
        // Closure links are recursed into at the point where they are met, rather than listed as
        // variables themselves. Null links are skipped.
        if (SpecialSymbolHelper.IsClosureReferenceField(field))
        {
          var closure = ValueReferenceFactory.CreateFieldReference(ctx, field, owner, type, ObjectValueFlags.Field);
          var closureValue = closure?.Value;
          if (closureValue != null && !Adapter.IsNull(ctx, closureValue))
            CollectHoistedLocals(ctx, Adapter.GetValueType(ctx, closureValue), closureValue, result, seenNames, depth + 1);
          continue;
        }
        // An inner closure's local hides an outer one of the same name.
        if (SpecialSymbolHelper.GetHoistedLocalFieldName(field, ctx, out var localName) && seenNames.Add(localName))
        {
          var reference = ValueReferenceFactory.CreateFieldReference(ctx, field, owner, type, ObjectValueFlags.Variable, localName);
          // A field the factory cannot build a reference for is left out of the result.
          if (reference != null) result.Add(reference);
        }
      }
    }
  }
}
