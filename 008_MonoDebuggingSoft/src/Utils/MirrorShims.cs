using System;
using System.Collections.Generic;
using Mono.Debugger.Soft;

namespace Mono.Debugging.Soft;

using JetBrains.Annotations;

/// <summary>
/// Members the code calls on the wire client that the stock library (Debian's Mono.Debugger.Soft) does not have,
/// written over the members it has.
/// </summary>
public static class MirrorShims
{
  private static readonly System.Reflection.FieldInfo ourIdField =
    typeof(Mirror).GetField("id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

  extension([NotNull] Mirror mirror)
  {
    /// <summary>The mirror's id in the debugger protocol (the wire client keeps it internal).</summary>
    public long Id => (long) ourIdField.GetValue(mirror);
  }

  extension([NotNull] Value value)
  {
    /// <summary>
    /// The runtime type of any value. A primitive has no type of its own in the wire client: it is looked up in the
    /// root domain's core library by its .NET type; null gives System.Object.
    /// </summary>
    [NotNull]
    public TypeMirror Type => value switch
    {
      ObjectMirror objectMirror => objectMirror.Type,
      StructMirror structMirror => structMirror.Type,
      PointerValue pointerValue => pointerValue.Type,
      PrimitiveValue primitiveValue => value.VirtualMachine.RootDomain.Corlib.GetType((primitiveValue.Value?.GetType() ?? typeof(object)).FullName),
      _ => throw new ArgumentException($"Unexpected value {value}")
    };
  }

  /// <summary>
  /// Boxes the value. The wire client boxes a value as its own type, so the value must already be of the target type
  /// (the callers convert it first).
  /// </summary>
  [NotNull]
  public static ObjectMirror CreateBoxedValue([NotNull] this AppDomainMirror domain, [NotNull] Value value, [NotNull] TypeMirror type) =>
    domain.CreateBoxedValue(value);

  /// <summary>
  /// A debuggee value for a .NET value: a string is created in the domain, anything else is a primitive.
  /// </summary>
  [NotNull]
  public static Value CreateValue([NotNull] this VirtualMachine vm, [CanBeNull] object value, [NotNull] AppDomainMirror domain) =>
    value is string text ? domain.CreateString(text) : vm.CreateValue(value);

  /// <summary>
  /// The flat (row-major) position of an element of a possibly multi-dimensional array, from its per-dimension
  /// indices: for a [2, 3] array with lower bounds 0, indices {1, 2} give 5.
  /// </summary>
  public static int GetAbsoluteIndex([NotNull] this ArrayMirror array, [NotNull] int[] indices)
  {
    if (indices.Length != array.Rank)
      throw new ArgumentException($"Expected {array.Rank} indices, got {indices.Length}");
    var index = 0;
    for (var dimension = 0; dimension < indices.Length; dimension++)
    {
      var position = indices[dimension] - array.GetLowerBound(dimension);
      var length = array.GetLength(dimension);
      if (position < 0 || position >= length)
        throw new IndexOutOfRangeException();
      index = index * length + position;
    }
    return index;
  }

  /// <summary>
  /// Whether a method can be invoked on the value (an object, struct, type or primitive).
  /// </summary>
  public static bool IsInvocable([CanBeNull] this Mirror mirror) => mirror is IInvokable || mirror is PrimitiveValue;
}

/// <summary>
/// Invokes a method on any mirror that can own the call (an object, struct, type or primitive); the wire client has
/// the calls on each kind of mirror separately.
/// </summary>
public static class InvocationsAPI
{
  [NotNull]
  public static IAsyncResult BeginInvokeMethod([NotNull] Mirror owner, [NotNull] ThreadMirror thread, [NotNull] MethodMirror method,
    [NotNull] IList<Value> arguments, InvokeOptions options, AsyncCallback callback, object state) => owner switch
  {
    IInvokable invokable => invokable.BeginInvokeMethod(thread, method, arguments, options, callback, state),
    PrimitiveValue primitive => primitive.BeginInvokeMethod(thread, method, arguments, options, callback, state),
    _ => throw new ArgumentException($"Methods cannot be invoked on {owner}")
  };

  [NotNull]
  public static InvokeResult EndInvokeMethodWithResult([NotNull] Mirror owner, [NotNull] IAsyncResult asyncResult) => owner switch
  {
    IInvokable invokable => invokable.EndInvokeMethodWithResult(asyncResult),
    PrimitiveValue primitive => primitive.EndInvokeMethodWithResult(asyncResult),
    _ => throw new ArgumentException($"Methods cannot be invoked on {owner}")
  };
}
