/*
 * Extension helpers for debuggee values during evaluation. They box and unbox based on the runtime
 * type reported by the session adapter, and test for zero or null, recursing through struct
 * fields.
 */
using System;
using System.Linq;
using Mono.Debugger.Soft;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft.Utils;

using JetBrains.Annotations;

public static class ValueUtil
{
  [NotNull]
  public static Value BoxIfNeeded([NotNull] this Value value, [NotNull] SoftEvaluationContext ctx)
  {
    var targetType = ctx.Session.Adapter.GetValueType(ctx, value);
    // Value types, and primitive types held as a PrimitiveValue, are boxed in the context's
    // domain; a runtime that cannot box is reported as an EvaluatorException.
    if (targetType.IsValueType || (targetType.IsPrimitive && value is PrimitiveValue))
    {
      try
      {
        return ctx.Domain.CreateBoxedValue(value);
      }
      catch (NotSupportedException)
      {
        throw new EvaluatorException("This runtime does not support creating boxed values.");
      }
    }

    return value;
  }

  [NotNull]
  public static Value UnboxIfNeeded([NotNull] this Value value, [NotNull] SoftEvaluationContext ctx)
  {
    var targetType = ctx.Session.Adapter.GetValueType(ctx, value);
    // A StructMirror whose type is primitive is replaced by its first field.
    if (value is StructMirror structMirror && targetType.IsPrimitive)
      return structMirror.Fields.First();
    return value;
  }

  public static bool IsZeroOrNull(this Value value)
  {
    switch (value)
    {
      case ObjectMirror objectMirror: return objectMirror.IsNull();

      case EnumMirror enumMirror:
        // An enum is zero when its first field, read as a primitive, is zero.
        return ((PrimitiveValue)enumMirror.Fields[0]).PrimitiveIsZero();

      case PointerValue pointerValue:
        return pointerValue.Address == 0;

      case PrimitiveValue primitiveValue: return primitiveValue.PrimitiveIsZero();
      case StructMirror structMirror: return structMirror.StructIsZero();
      // Any value kind not matched above throws.
      default: throw new ArgumentException("Unexpected value for zero-null check");
    }
  }

  /// <summary>
  /// Every field must be zero or null, recursing into nested structs. For example, fields (0, null
  /// object) give true, while (0, 1) give false at the second field.
  /// </summary>
  public static bool StructIsZero(this StructMirror structMirror)
  {
    foreach (var field in structMirror.Fields)
    {
      if (!field.IsZeroOrNull())
        return false;
    }

    return true;
  }

  public static bool PrimitiveIsZero(this PrimitiveValue value)
  {
    // A null payload and false both count as zero. float and double compare numerically, so -0.0
    // is zero and NaN is not. Any other payload type throws.
    switch (value.Value)
    {
      case null: return true;
      case bool value1: return !value1;
      case char value1: return value1 == 0;
      case sbyte value1: return value1 == 0;
      case byte value1: return value1 == 0;
      case short value1: return value1 == 0;
      case ushort value1: return value1 == 0;
      case int value1: return value1 == 0;
      case uint value1: return value1 == 0;
      case long value1: return value1 == 0;
      case ulong value1: return value1 == 0;
      case float value1: return value1 == 0;
      case double value1: return value1 == 0;
      case nint value1: return value1 == 0;
      case nuint value1: return value1 == 0;
      default: throw new ArgumentException($"Unexpected value {value.Value} for zero check");
    }
  }

  public static bool IsNull(this Value value)
  {
    // Only an object at address 0 or a primitive with a null payload counts as null; every other
    // value, structs included, does not.
    switch (value)
    {
      case ObjectMirror objectMirror:
        return objectMirror.Address == 0;
      case PrimitiveValue primitiveValue when primitiveValue.Value == null:
        return true;
    }

    return false;
  }
}
