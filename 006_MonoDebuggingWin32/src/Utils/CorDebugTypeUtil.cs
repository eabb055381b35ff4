using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Reader.API;
using JetBrains.UI.Interop;

namespace Mono.Debugging.Win32.Utils
{
  public static class CorDebugTypeUtil
  {
    /// <summary>
    /// Walks a runtime type and rebuilds it with the transform: named types with their converted arguments,
    /// primitives by element type, and arrays, pointers and byrefs around their converted element.
    /// </summary>
    public static T Transform<T>([NotNull] this ICorDebugType type, [NotNull] ICorTypeToAnotherTypeTransform<T> transform)
    {
      var elementType = type.GetElementType();
      switch (elementType)
      {
        case CorElementType.ELEMENT_TYPE_CLASS:
        case CorElementType.ELEMENT_TYPE_VALUETYPE:
        case CorElementType.ELEMENT_TYPE_GENERICINST:
          var arguments = type.TypeParameters();
          var converted = new T[arguments.Length];
          for (var i = 0; i < arguments.Length; i++)
            converted[i] = arguments[i].Transform(transform);
          return transform.CreateNamedType(type.GetClass(), converted);
        case CorElementType.ELEMENT_TYPE_PTR:
          return transform.CreatePointerType(FirstParameter(type).Transform(transform));
        case CorElementType.ELEMENT_TYPE_BYREF:
          return transform.CreateByRefType(FirstParameter(type).Transform(transform));
        case CorElementType.ELEMENT_TYPE_SZARRAY:
          return transform.CreateSzArrayType(FirstParameter(type).Transform(transform));
        case CorElementType.ELEMENT_TYPE_ARRAY:
          type.GetRank(out var rank).AssertSucceeded("type.GetRank()");
          return transform.CreateMdArrayType(FirstParameter(type).Transform(transform), rank, new uint[rank], new int[rank]);
        default:
          return transform.CreateByElementType((ElementType) elementType);
      }
    }

    /// <summary>A new instance of the type in the debuggee, its fields zeroed: no constructor runs.</summary>
    [NotNull]
    public static ICorDebugValue NewObjectNoConstructor([NotNull] ICorDebugType type, [NotNull] CorEvaluationContext ctx)
    {
      return ctx.RuntimeInvoke(CorMethodCall.FunctionOrClass.FromClassWithDefaultCtor(type.GetClass()), type.TypeParameters(true), null,
        new ICorDebugValue[0]);
    }

    private static ICorDebugType FirstParameter(ICorDebugType type)
    {
      type.GetFirstTypeParameter(out var parameter).AssertSucceeded("type.GetFirstTypeParameter()");
      return parameter;
    }
  }
}
