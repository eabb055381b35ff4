/*
 * Wraps a debuggee array mirror so the evaluator can read and write its elements by flat or
 * multi-dimensional index. Per-dimension lower bounds and lengths are fetched once and cached.
 * Multi-dimensional indices are turned into a flat index by the mirror before each read or write.
 */
using System;
using System.Linq;
using Mono.Debugger.Soft;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft
{
  public class ArrayAdaptor : ICollectionAdaptor<TypeMirror, Value>, IDebuggerIdHolder
  {
    readonly ArrayMirror array;
    int[] dimensions;
    int[] bounds;

    public ArrayAdaptor(ArrayMirror array)
    {
      this.array = array;
    }

    public Value CollectionObject => array;

    public int[] GetLowerBounds()
    {
      // Filled on the first call and then reused. Every caller gets the same array instance, so
      // changing its contents changes later results.
      if (bounds == null)
      {
        bounds = new int[array.Rank];
        for (int n = 0; n < array.Rank; n++)
          bounds[n] = array.GetLowerBound(n);
      }
      return bounds;
    }

    public int[] GetDimensions()
    {
      if (dimensions == null)
      {
        dimensions = new int[array.Rank];
        for (int n = 0; n < array.Rank; n++)
          dimensions[n] = array.GetLength(n);
      }
      return dimensions;
    }

    /// <summary>
    /// Reads a one-element slice at the flattened position and returns its only entry.
    /// </summary>
    public Value GetElement(int[] indices) =>
      array.GetValues(array.GetAbsoluteIndex(indices), 1)[0];

    public Value GetElement(int index) =>
      array.GetValues(index, 1)[0];

    public Value[] GetElements(int[] indices, int count) =>
      array.GetValues(array.GetAbsoluteIndex(indices), count).ToArray();

    public void SetElement(int[] indices, Value val) =>
      array.SetValues(array.GetAbsoluteIndex(indices), new Value[] { val });

    public void SetElement(int index, Value val) =>
      array.SetValues(index, new Value[] { val });

    public TypeMirror ElementType =>
      array.Type.GetElementType();

    public long Id => array.Id;
  }
}
