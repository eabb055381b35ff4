/*
 * Wraps a debuggee value for callers that want it raw. Create sorts each value once into one of
 * four shapes: a null marker, a string whose text is copied out through the adaptor, a primitive
 * holding its boxed .NET value, or a plain wrapper for everything else. The constructor is
 * protected, so only Create and the nested classes make instances.
 */
using System;
using JetBrains.Annotations;
using Mono.Debugging.Backend;

namespace Mono.Debugging.Win32
{
  /// <summary>A debuggee value handed on as is: a string or a primitive also gives its .NET value, read when it is made.</summary>
  public class CorRawValue : IRawValue<ICorValue>
  {
    protected CorRawValue([CanBeNull] ICorValue value, bool isNull)
    {
      TargetObject = value;
      IsNull = isNull;
    }

    public ICorValue TargetObject { get; }
    public bool IsNull { get; }

    [NotNull]
    public static CorRawValue Create([NotNull] CorObjectAdaptor adaptor, [NotNull] CorEvaluationContext ctx, [CanBeNull] ICorValue value)
    {
      // The null test comes first, so a null string reference becomes a null value and never
      // reaches the string adaptor.
      if (value == null || adaptor.IsNull(ctx, value))
        return new CorRawValue(value, true);
      if (adaptor.IsString(ctx, value))
        return new StringValue(value, adaptor.CreateStringAdaptor(ctx, value).Value);
      // A primitive whose conversion does not yield a ValueType falls through to the plain wrapper
      // instead of failing.
      if (adaptor.IsPrimitive(ctx, value) && adaptor.TargetObjectToObject(ctx, value) is ValueType primitive)
        return new PrimitiveValue(value, primitive);
      return new CorRawValue(value, false);
    }

    private sealed class StringValue : CorRawValue, IRawValueString
    {
      public StringValue(ICorValue value, string text) : base(value, false)
      {
        Value = text;
      }

      public string Value { get; }
      public int Length => Value.Length;
      public string Substring(int index, int length) => Value.Substring(index, length);
    }

    private sealed class PrimitiveValue : CorRawValue, IRawValuePrimitive
    {
      public PrimitiveValue(ICorValue value, ValueType primitive) : base(value, false)
      {
        Value = primitive;
      }

      public ValueType Value { get; }
    }
  }
}
