/*
 * Helpers over the runtime debugging API's values. GetRealObject peels reference and box layers to
 * reach the object itself, and Box, SetValue and the enum helpers build on it, so a caller may
 * pass a reference, a box or the object alike. A failing HRESULT from these calls becomes an
 * assertion failure rather than a returned code.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Win32.Utils;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.UI.Interop;

namespace Mono.Debugging.Win32
{
  public static class CorValueUtil
  {
    /// <summary>
    /// The object behind the value: non-null references are followed and, when unbox is set, boxes opened.
    /// </summary>
    [NotNull]
    public static ICorDebugValue GetRealObject([NotNull] this ICorDebugValue value, [NotNull] CorEvaluationContext ctx, bool unbox = true)
    {
      // The loop also follows a reference to a reference; a null reference stops it and is
      // returned itself, since there is nothing to dereference.
      while (value.QI<ICorDebugReferenceValue>() is { } reference && !reference.IsNull())
        value = reference.Dereference();
      // Opening a box yields its contents, so a boxed int gives the int value; with unbox false
      // the box object is returned instead.
      if (unbox && value.QI<ICorDebugBoxValue>() is { } box)
      {
        box.GetObject(out var unboxed).AssertSucceeded("box.GetObject()");
        value = unboxed;
      }
      return value;
    }

    [CanBeNull]
    public static T GetRealObject<T>([NotNull] this ICorDebugValue value, [NotNull] CorEvaluationContext ctx, bool unbox) where T : SharpGen.Runtime.ComObject =>
      value.GetRealObject(ctx, unbox).QI<T>();

    [NotNull]
    public static ICorDebugValue GetRealObject([NotNull] this ICorValue value, [NotNull] CorEvaluationContext ctx) => value.Value.GetRealObject(ctx);

    /// <summary>A boxed copy of a primitive or struct value; any other value as it is.</summary>
    [NotNull]
    public static ICorDebugValue Box([NotNull] this ICorDebugValue value, [NotNull] CorObjectAdaptor adapter, [NotNull] CorEvaluationContext ctx)
    {
      var real = value.GetRealObject(ctx);
      // A value that is neither a primitive (a generic value) nor a value-class object goes back
      // unchanged, and it is the caller's own value that is returned, not the dereferenced one.
      if (real.QI<ICorDebugGenericValue>() == null && !(real.QI<ICorDebugObjectValue>() is { } objectValue && IsValueClass(objectValue)))
        return value;
      // The new object of the exact type runs no constructor; its contents come only from the copy
      // into its unboxed interior on the next line.
      var boxed = CorDebugTypeUtil.NewObjectNoConstructor(real.GetExactType(), ctx);
      real.CopyTo(boxed.GetRealObject(ctx), false);
      return boxed;
    }

    [NotNull]
    public static ICorValue Box([NotNull] this ICorValue value, [NotNull] CorObjectAdaptor adapter, [NotNull] CorEvaluationContext ctx) =>
      SimpleCorValue.Create(value.Value.Box(adapter, ctx));

    /// <summary>Writes the new value into the place the value reads from.</summary>
    public static void SetValue([NotNull] this ICorValue value, [NotNull] CorObjectAdaptor adapter, [NotNull] CorEvaluationContext ctx, [NotNull] ICorValue newValue)
    {
      newValue.Value.CopyTo(value.Value, true);
    }

    public static bool IsEnum([NotNull] this ICorDebugValue value, [NotNull] CorEvaluationContext ctx) =>
      value.GetExactType().GetMetadataType(ctx.Session).IsEnum();

    /// <summary>The enum's underlying integral field (value__).</summary>
    [NotNull]
    public static ICorDebugValue GetEnumUnderlyingValue([NotNull] this ICorDebugValue value, [NotNull] CorEvaluationContext ctx)
    {
      // Dereferencing and unboxing come first, so a reference to a boxed enum works too; a value
      // that is not an object value ends here with the exception.
      var objectValue = value.GetRealObject<ICorDebugObjectValue>(ctx, true) ?? throw new InvalidOperationException("Not an enum value");
      var enumType = (IMetadataClassType) value.GetExactType().GetMetadataType(ctx.Session);
      // An enum declares exactly one instance field, so the first non-static field is the
      // underlying one; it is then read by its token through the object's own class.
      var field = enumType.Type.GetFields().First(x => !x.IsStatic);
      objectValue.GetClass(out var enumClass).AssertSucceeded("value.GetClass()");
      objectValue.GetFieldValue(enumClass, field.Token.Value, out var underlying).AssertSucceeded("value.GetFieldValue(value__)");
      return underlying;
    }

    /// <summary>Sets a primitive; a struct value (an enum) goes to setValueType instead.</summary>
    public static void SetValue([NotNull] this ICorDebugGenericValue value, [NotNull] object primitive, [NotNull] Action<ICorDebugGenericValue> setValueType)
    {
      // Only the element type decides: a value typed ELEMENT_TYPE_VALUETYPE goes to the callback
      // and the primitive is ignored, while every other type takes the primitive.
      if (value.Type() == CorElementType.ELEMENT_TYPE_VALUETYPE)
        setValueType(value);
      else
        ICorDebugValueEx.SetValue(value, primitive);
    }

    /// <summary>
    /// A failing HRESULT counts as "not a value class", so Box leaves such a value as it is.
    /// </summary>
    private static bool IsValueClass(ICorDebugObjectValue value) => value.IsValueClass(out bool isValueClass) >= 0 && isValueClass;
  }
}
