/*
 * Converts debugger type shapes into another representation, one method per shape: named classes
 * with generic arguments, element types, pointers, by-refs, single-dimension arrays, and
 * multi-dimension arrays with rank, sizes and lower bounds. COM object types have their own
 * method. Composite types take already converted element or underlying types as arguments.
 */
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Win32
{
  public interface ICorTypeToAnotherTypeTransform<TAnotherType>
  {
    TAnotherType CreateNamedType(ICorDebugClass corDebugClass, TAnotherType[] typeArguments);
    TAnotherType CreateByElementType(ElementType elementType);
    TAnotherType CreatePointerType(TAnotherType underlyingType);
    TAnotherType CreateByRefType(TAnotherType underlyingType);
    TAnotherType CreateSzArrayType(TAnotherType elementType);
    TAnotherType CreateMdArrayType(TAnotherType elementType, uint nRank, uint[] sizes, int[] lowBounds);
    TAnotherType CreateComObjectType(ICorDebugClass corDebugClass, ICorDebugComObjectValue comObjectValue);
  }
}
