/*
 * Wraps a debuggee array value. Elements are reached by flat index or by multi-dimensional
 * indices, and lower bounds and dimensions are reported per dimension. GetElements returns count
 * elements for the given indices.
 */
using JetBrains.Util;


namespace Mono.Debugging.Evaluation
{
    public interface ICollectionAdaptor<out TType, TValue>
    {
        TValue CollectionObject {get;}

        int[] GetLowerBounds();

        int[] GetDimensions();

        TValue GetElement (int[] indices);

        TValue GetElement (int index);

        TValue[] GetElements(int[] indices, int count);

        TType ElementType { get; }

        void SetElement (int[] indices, TValue val);

        void SetElement (int index, TValue val);
    }
}
