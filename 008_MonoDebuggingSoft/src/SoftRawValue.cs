/*
 * Wraps a debuggee value for the front end, and Create picks the wrapper by the value's kind.
 * Strings and primitives that hold a .NET value type get subclasses that also expose that value.
 * Anything else, null included, gets the plain wrapper.
 */
using System;
using JetBrains.Annotations;
using Mono.Debugger.Soft;
using Mono.Debugging.Backend;
using Mono.Debugging.Soft.Utils;

namespace Mono.Debugging.Soft
{
  /// <summary>A debuggee value handed to the front end as is: a string or a primitive also gives its .NET value.</summary>
  public class SoftRawValue : IRawValue<Value>
  {
    protected SoftRawValue([CanBeNull] Value value)
    {
      TargetObject = value;
    }

    public Value TargetObject { get; }
    /// <summary>
    /// Both a missing mirror and a debuggee null count as null, so Create(null) returns a plain
    /// wrapper whose IsNull is true.
    /// </summary>
    public bool IsNull => TargetObject == null || TargetObject.IsNull();

    [NotNull]
    public static SoftRawValue Create([CanBeNull] Value value)
    {
      switch (value)
      {
        case StringMirror str:
          return new StringValue(str);
        // A primitive whose Value is not a value type, such as a null, falls through to the plain
        // wrapper.
        case PrimitiveValue primitive when primitive.Value is ValueType:
          return new PrimitiveRawValue(primitive);
        default:
          return new SoftRawValue(value);
      }
    }

    private sealed class StringValue : SoftRawValue, IRawValueString
    {
      public StringValue(StringMirror value) : base(value)
      {
        // The string is fetched once, here; Length and Substring then work on the stored string
        // and never go back to the debuggee.
        Value = value.Value;
      }

      public string Value { get; }
      public int Length => Value.Length;
      public string Substring(int index, int length) => Value.Substring(index, length);
    }

    private sealed class PrimitiveRawValue : SoftRawValue, IRawValuePrimitive
    {
      public PrimitiveRawValue(PrimitiveValue value) : base(value)
      {
        Value = (ValueType) value.Value;
      }

      public ValueType Value { get; }
    }
  }
}
