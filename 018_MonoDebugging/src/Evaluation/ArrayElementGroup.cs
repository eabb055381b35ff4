using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;

namespace Mono.Debugging.Evaluation
{
  /// <summary>
  /// The elements of an array as the front end expands them: one dimension at a time (a group per index of the outer
  /// dimensions), and the last dimension in ranges of at most <see cref="MaxChildCount"/> elements. The back end reads
  /// the elements of a range.
  /// </summary>
  public abstract class ArrayElementGroupBase<TContext, TType, TValue> : IObjectValueSource<TContext>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    /// <summary>A range with more elements than this is split into ranges.</summary>
    public const int MaxChildCount = 100;

    protected readonly IObjectValueAdaptor<TContext, TType, TValue> adapter;
    protected readonly TContext context;
    protected readonly int[] dimensions;
    protected readonly int[] baseIndices;
    protected readonly int firstIndex;
    protected readonly int lastIndex;

    /// <param name="dimensions">The length of each dimension.</param>
    /// <param name="baseIndices">The indices of the outer dimensions this group is in; empty for the whole array.</param>
    /// <param name="firstIndex">The first index of the range in the next dimension.</param>
    /// <param name="lastIndex">The last index of the range, inclusive; -1 for the whole dimension.</param>
    protected ArrayElementGroupBase([NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter, [NotNull] TContext context, [NotNull] int[] dimensions,
      [NotNull] int[] baseIndices, int firstIndex, int lastIndex, [CanBeNull] IDebuggerHierarchicalObject parentSource)
    {
      this.adapter = adapter;
      this.context = context;
      this.dimensions = dimensions;
      this.baseIndices = baseIndices;
      this.firstIndex = firstIndex;
      this.lastIndex = lastIndex;
      ParentSource = parentSource;
    }

    public TContext Context => context;
    IEvaluationContext IObjectValueSource.Context => context;
    public IDebuggerHierarchicalObject ParentSource { get; }

    /// <summary>The array's dimensions as shown for the whole array, e.g. "[3, 4]".</summary>
    public string GetPresentationName() => IndicesToString(dimensions);

    /// <summary>Whether the group is a range of elements ([0..99]) rather than a whole dimension.</summary>
    public bool IsRange => lastIndex != -1;

    public string Name
    {
      get
      {
        var lowerBounds = GetLowerBounds();
        var prefix = string.Join(", ", baseIndices.Select((x, i) => (x + lowerBounds[i]).ToString()));
        if (!IsRange)
          return "[" + prefix + "]";
        var bound = lowerBounds[baseIndices.Length];
        return "[" + (prefix.Length == 0 ? "" : prefix + ", ") + (firstIndex + bound) + ".." + (lastIndex + bound) + "]";
      }
    }

    public ObjectValue[] GetChildren(ObjectPath path, int index, int count, IEvaluationOptions options)
    {
      var ctx = options == null ? context : (TContext) context.WithOptions(options);
      var dimension = baseIndices.Length;
      if (dimension == dimensions.Length)
        return new ObjectValue[0];

      // An outer dimension: one group per index.
      if (dimension < dimensions.Length - 1)
      {
        return Enumerable.Range(0, dimensions[dimension])
          .Select(i => ToObjectValue(GetChildArrayElementGroup(adapter, ctx, baseIndices.Concat(new[] {i}).ToArray(), this), path))
          .ToArray();
      }

      var first = IsRange ? firstIndex : 0;
      var last = IsRange ? lastIndex : dimensions[dimension] - 1;
      if (index >= 0 && count > 0)
        return OnGetArrayAdapterChildren(ctx, baseIndices.Concat(new[] {first + index}).ToArray(), first + index, Math.Min(count, last - first - index + 1), Name);

      var length = last - first + 1;
      if (length <= MaxChildCount)
        return GetObjectValuesFromRange(ctx, baseIndices.Concat(new[] {first}).ToArray(), 0, Math.Max(0, length), path);

      // Too many: ranges of a power of MaxChildCount elements, so that each range has at most MaxChildCount children.
      var rangeSize = MaxChildCount;
      while (length / rangeSize > MaxChildCount)
        rangeSize *= MaxChildCount;
      var groups = new List<ObjectValue>();
      for (var from = first; from <= last; from += rangeSize)
        groups.Add(ToObjectValue(GetChildArrayElementGroup(adapter, ctx, baseIndices, from, Math.Min(last, from + rangeSize - 1), this), path));
      return groups.ToArray();
    }

    private static ObjectValue ToObjectValue(ArrayElementGroupBase<TContext, TType, TValue> group, ObjectPath path) =>
      ObjectValue.CreateObject(group, path.Append(group.Name), null, new SimpleValuePresentation("", StringPresentationKind.Raw),
        ObjectValueFlags.Group | ObjectValueFlags.ReadOnly, null);

    [NotNull]
    protected abstract ArrayElementGroupBase<TContext, TType, TValue> GetChildArrayElementGroup(IObjectValueAdaptor<TContext, TType, TValue> adapter,
      TContext cctx, int[] baseIndices, int from, int to, IDebuggerHierarchicalObject parentSource);

    [NotNull]
    protected abstract ArrayElementGroupBase<TContext, TType, TValue> GetChildArrayElementGroup(IObjectValueAdaptor<TContext, TType, TValue> adaptor,
      TContext cctx, int[] currentIndex, IDebuggerHierarchicalObject parentSource);

    /// <summary>The lower bound of each dimension.</summary>
    [NotNull] protected abstract int[] GetLowerBounds();

    /// <summary>The elements from currentIndex on (its last index moving), count of them.</summary>
    [NotNull] protected abstract ObjectValue[] GetObjectValuesFromRange(TContext cctx, int[] currentIndex, int offset, int count, ObjectPath newPath);

    /// <summary>A page of elements the front end asked for by position: count of them from idx.</summary>
    [NotNull] protected abstract ObjectValue[] OnGetArrayAdapterChildren(TContext ctx, int[] idx, int firstItemIndex, int count, string arrayIndexPart);

    public abstract ObjectValue GetValue(ObjectPath path, IEvaluationOptions options);
    public abstract ValuePresentation SetValue(ObjectPath path, string value, IEvaluationOptions options);
    public abstract IRawValue GetRawValue(ObjectPath path, IEvaluationOptions options);
    public abstract void SetRawValue(ObjectPath path, IRawValue value, IEvaluationOptions options);

    /// <summary>"[1, 2]" for the indices 1 and 2.</summary>
    protected static string IndicesToString(int[] indices) => "[" + string.Join(", ", indices) + "]";

    /// <summary>The indices of "[1, 2]" or "1,2".</summary>
    protected static int[] StringToIndices(string text) =>
      text.Trim('[', ']').Split(',').Select(x => int.Parse(x.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
  }

  /// <summary>
  /// The elements of an array read through the back end's collection adaptor; each element is shown from the group,
  /// which finds it again by the indices in its name.
  /// </summary>
  public class ArrayElementGroup<TContext, TType, TValue> : ArrayElementGroupBase<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    private readonly ICollectionAdaptor<TType, TValue> myArray;

    public ArrayElementGroup([NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter, [NotNull] TContext context,
      [NotNull] ICollectionAdaptor<TType, TValue> array, [CanBeNull] IDebuggerHierarchicalObject parentSource)
      : this(adapter, context, array, new int[0], 0, -1, parentSource)
    {
    }

    private ArrayElementGroup(IObjectValueAdaptor<TContext, TType, TValue> adapter, TContext context, ICollectionAdaptor<TType, TValue> array,
      int[] baseIndices, int firstIndex, int lastIndex, IDebuggerHierarchicalObject parentSource)
      : base(adapter, context, array.GetDimensions(), baseIndices, firstIndex, lastIndex, parentSource)
    {
      myArray = array;
    }

    /// <summary>The element at the indices written as in its name ("3" or "1,2"), counted from the lower bounds.</summary>
    public TValue GetElement([NotNull] string indices) => myArray.GetElement(StringToIndices(indices));

    protected override ArrayElementGroupBase<TContext, TType, TValue> GetChildArrayElementGroup(IObjectValueAdaptor<TContext, TType, TValue> adapter,
      TContext cctx, int[] baseIndices, int from, int to, IDebuggerHierarchicalObject parentSource) =>
      new ArrayElementGroup<TContext, TType, TValue>(adapter, cctx, myArray, baseIndices, from, to, parentSource);

    protected override ArrayElementGroupBase<TContext, TType, TValue> GetChildArrayElementGroup(IObjectValueAdaptor<TContext, TType, TValue> adaptor,
      TContext cctx, int[] currentIndex, IDebuggerHierarchicalObject parentSource) =>
      new ArrayElementGroup<TContext, TType, TValue>(adaptor, cctx, myArray, currentIndex, 0, -1, parentSource);

    protected override int[] GetLowerBounds() => myArray.GetLowerBounds();

    protected override ObjectValue[] GetObjectValuesFromRange(TContext cctx, int[] currentIndex, int offset, int count, ObjectPath newPath)
    {
      var lowerBounds = GetLowerBounds();
      var start = currentIndex.ToArray();
      start[start.Length - 1] += offset;
      var values = count == 0 ? new TValue[0] : myArray.GetElements(start.Select((x, i) => x + lowerBounds[i]).ToArray(), count);
      var result = new ObjectValue[values.Length];
      for (var i = 0; i < values.Length; i++)
      {
        var indices = start.Select((x, d) => x + lowerBounds[d]).ToArray();
        indices[indices.Length - 1] += i;
        result[i] = CreateElementValue(cctx, indices, values[i]);
      }
      return result;
    }

    protected override ObjectValue[] OnGetArrayAdapterChildren(TContext ctx, int[] idx, int firstItemIndex, int count, string arrayIndexPart) =>
      GetObjectValuesFromRange(ctx, idx, 0, count, new ObjectPath(arrayIndexPart));

    private ObjectValue CreateElementValue(TContext ctx, int[] indices, TValue value)
    {
      var name = IndicesToString(indices);
      var result = adapter.CreateObjectValue(ctx, this, new ObjectPath(name), value, ObjectValueFlags.Variable);
      result.Name = name;
      return result;
    }

    public override ObjectValue GetValue(ObjectPath path, IEvaluationOptions options)
    {
      var ctx = options == null ? context : (TContext) context.WithOptions(options);
      var indices = StringToIndices(path.LastName);
      return CreateElementValue(ctx, indices, myArray.GetElement(indices));
    }

    public override ValuePresentation SetValue(ObjectPath path, string value, IEvaluationOptions options)
    {
      var ctx = options == null ? context : (TContext) context.WithOptions(options);
      var newValue = adapter.Evaluators.GetEvaluator(ctx).Evaluate(ctx, value, myArray.ElementType).Value;
      var converted = adapter.Convert(ctx, newValue, myArray.ElementType);
      myArray.SetElement(StringToIndices(path.LastName), converted);
      return adapter.ValuePresenter.TargetValueToPresentation(ctx, converted);
    }

    public override IRawValue GetRawValue(ObjectPath path, IEvaluationOptions options) =>
      adapter.ToRawValue(options == null ? context : (TContext) context.WithOptions(options), this, myArray.GetElement(StringToIndices(path.LastName)));

    public override void SetRawValue(ObjectPath path, IRawValue value, IEvaluationOptions options)
    {
      if (!(value is IRawValue<TValue> raw))
        throw new ArgumentException("Not a value of this debugger", nameof(value));
      myArray.SetElement(StringToIndices(path.LastName), raw.TargetObject);
    }
  }
}
