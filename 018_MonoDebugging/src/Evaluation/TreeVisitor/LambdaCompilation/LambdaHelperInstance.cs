using JetBrains.Annotations;

namespace Mono.Debugging.Evaluation.TreeVisitor.LambdaCompilation
{
  /// <summary>
  /// The debuggee's LambdaHelper object (made by the helper assembly) that holds the lambdas of an evaluated
  /// expression; GetLambda reads one of them by its index.
  /// </summary>
  public class LambdaHelperInstance<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    private readonly TContext myContext;
    private readonly IObjectValueAdaptor<TContext, TType, TValue> myAdapter;

    private LambdaHelperInstance(TContext context, IObjectValueAdaptor<TContext, TType, TValue> adapter, TValue instance)
    {
      myContext = context;
      myAdapter = adapter;
      Instance = instance;
    }

    [NotNull] public TValue Instance { get; }

    public static LambdaHelperInstance<TContext, TType, TValue> Create([NotNull] TContext ctx, [NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter,
      [NotNull] TValue instance) => new LambdaHelperInstance<TContext, TType, TValue>(ctx, adapter, instance);

    public TValue GetLambda(int index) =>
      myAdapter.Invocator.InvokeInstanceMethod(myContext, Instance, "GetLambda", myAdapter.CreateValue(myContext, index)).Result;
  }
}
