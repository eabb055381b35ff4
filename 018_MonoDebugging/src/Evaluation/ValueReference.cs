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
  /// A place a debuggee value can be read from (and, where allowed, written to): a local, a field, the result of an
  /// expression. It is the source of the value it shows and of that value's children.
  /// </summary>
  public abstract class ValueReference<TContext, TType, TValue> : IObjectValueSource<TContext>, IDebuggerValueOwner<TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    protected ValueReference([NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter, [NotNull] TContext context)
    {
      Adapter = adapter;
      Context = context;
    }

    [NotNull] public IObjectValueAdaptor<TContext, TType, TValue> Adapter { get; }
    [NotNull] public TContext Context { get; protected set; }
    IEvaluationContext IObjectValueSource.Context => Context;

    public abstract TValue Value { get; set; }
    public abstract string Name { get; }
    public abstract TType Type { get; }
    public abstract ObjectValueFlags Flags { get; }

    [CanBeNull] public IDebuggerHierarchicalObject ParentSource { get; set; }

    /// <summary>The type that declares the member this reference reads (field, property); null for other values.</summary>
    [CanBeNull] public virtual TType DeclaringType => null;

    /// <summary>Whether the user may pin members of this value to the top (not for values of generated types).</summary>
    public bool CanPrioritizeMembers => MembersCanBePrioritized();

    protected virtual bool MembersCanBePrioritized() => Type != null;

    /// <summary>False when reading the value would run code the options don't allow (a property getter without
    /// target invokes); the value is then shown as not evaluated.</summary>
    protected virtual bool CanEvaluate([NotNull] IEvaluationOptions options) => true;

    /// <summary>Whether reading the value runs no code with side effects (a plain field or local is safe).</summary>
    protected virtual bool SafeToEvaluate => true;

    /// <summary>The value read in the given context.</summary>
    public virtual TValue GetValue([NotNull] TContext ctx) => Value;

    /// <summary>Writes the value in the given context.</summary>
    public virtual void SetValue([NotNull] TContext ctx, TValue value) => Value = value;

    /// <summary>The value as the front end shows it, read with the context's options.</summary>
    [NotNull] public ObjectValue ObjectValue => CreateObjectValue(Context.Options);

    [NotNull]
    public ObjectValue CreateObjectValue([CanBeNull] IEvaluationOptions options)
    {
      var context = options == null ? Context : (TContext) Context.WithOptions(options);
      var path = new ObjectPath(Name);
      if (!CanEvaluate(context.Options))
        return ObjectValue.CreateImplicitNotSupported(this, path, null, Flags);
      try
      {
        var value = Value;
        var result = Adapter.CreateObjectValue(context, this, path, value, Flags);
        result.Name = Name;
        return result;
      }
      catch (EvaluatorException e)
      {
        return ObjectValue.CreateError(this, path, null, e.Message, Flags);
      }
    }

    /// <summary>The member of the value with the name; null where there is none.</summary>
    [CanBeNull]
    public ValueReference<TContext, TType, TValue> GetChild([NotNull] string name, [CanBeNull] IEvaluationOptions options)
    {
      var context = options == null ? Context : (TContext) Context.WithOptions(options);
      var value = Value;
      if (value == null || Adapter.IsNull(context, value)) return null;
      return Adapter.GetMember(context, this, Type, value, name);
    }

    /// <summary>The members of the value, in the order they are shown.</summary>
    [NotNull, ItemNotNull]
    public IEnumerable<ValueReference<TContext, TType, TValue>> GetChildReferences([CanBeNull] IEvaluationOptions options)
    {
      var context = options == null ? Context : (TContext) Context.WithOptions(options);
      var value = Value;
      if (value == null || Adapter.IsNull(context, value)) return Enumerable.Empty<ValueReference<TContext, TType, TValue>>();
      return Adapter.GetMembersSorted(context, this, Type, value);
    }

    public virtual ObjectValue[] GetChildren(ObjectPath path, int index, int count, IEvaluationOptions options)
    {
      var context = options == null ? Context : (TContext) Context.WithOptions(options);
      return Adapter.GetObjectValueChildren(context, this, Value, index, count);
    }

    public virtual ObjectValue GetValue(ObjectPath path, IEvaluationOptions options) => CreateObjectValue(options);

    /// <summary>Evaluates the text and stores the result here.</summary>
    public virtual ValuePresentation SetValue(ObjectPath path, string value, IEvaluationOptions options)
    {
      if ((Flags & ObjectValueFlags.ReadOnly) != 0)
        throw new EvaluatorException($"'{Name}' is read-only");
      var context = options == null ? Context : (TContext) Context.WithOptions(options);
      var newValue = Adapter.Evaluators.GetEvaluator(context).Evaluate(context, value, Type);
      Value = Adapter.Convert(context, newValue.Value, Type);
      return Adapter.ValuePresenter.TargetValueToPresentation(context, Value);
    }

    public virtual IRawValue GetRawValue(ObjectPath path, IEvaluationOptions options) =>
      Adapter.ToRawValue(options == null ? Context : (TContext) Context.WithOptions(options), this, Value);

    public virtual void SetRawValue(ObjectPath path, IRawValue value, IEvaluationOptions options)
    {
      if (!(value is IRawValue<TValue> raw))
        throw new ArgumentException("Not a value of this debugger", nameof(value));
      Value = raw.TargetObject;
    }

    public override string ToString() => Name;
  }

  /// <summary>
  /// A value the user named ($name), kept across evaluations while the debuggee object stays valid.
  /// </summary>
  public abstract class UserVariableReference<TContext, TType, TValue> : ValueReference<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    private readonly string myName;
    private readonly TType myType;

    protected UserVariableReference([NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter, [NotNull] TContext ctx, [NotNull] string name, [NotNull] TType type)
      : base(adapter, ctx)
    {
      myName = name;
      myType = type;
    }

    [CanBeNull] protected TValue CurrentValue { get; private set; }

    /// <summary>Whether the debuggee object the variable holds still exists.</summary>
    protected abstract bool IsValid();

    public override TValue Value
    {
      get => IsValid() ? CurrentValue : throw new EvaluatorException($"The object of '{myName}' is no longer available");
      set => CurrentValue = value;
    }

    public override string Name => myName;
    public override TType Type => myType;
    public override ObjectValueFlags Flags => ObjectValueFlags.Variable;
  }

  /// <summary>
  /// A value that is not stored anywhere in the debuggee: the result of an expression, or no value for a void call.
  /// </summary>
  public class LiteralValueReference<TContext, TType, TValue> : ValueReference<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    private readonly string myName;
    private readonly TValue myValue;
    private readonly bool myIsVoid;

    public LiteralValueReference([NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter, [NotNull] TContext ctx, [NotNull] string name, TValue value, bool isVoid)
      : base(adapter, ctx)
    {
      myName = name;
      myValue = value;
      myIsVoid = isVoid;
    }

    public bool IsVoid => myIsVoid;

    public override TValue Value
    {
      get => myIsVoid ? throw new EvaluatorException("Expression has been evaluated and has no value") : myValue;
      set => throw new EvaluatorException("Value cannot be modified");
    }

    public override string Name => myName;
    public override TType Type => myIsVoid ? null : Adapter.GetValueType(Context, myValue);
    public override ObjectValueFlags Flags => ObjectValueFlags.Literal | ObjectValueFlags.ReadOnly;
  }

  public static class LiteralValueReference
  {
    public static ValueReference<TContext, TType, TValue> CreateTargetObjectLiteral<TContext, TType, TValue>(
      [NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter, [NotNull] TContext ctx, [NotNull] string name, [NotNull] TValue value)
      where TContext : EvaluationContext where TType : class where TValue : class =>
      new LiteralValueReference<TContext, TType, TValue>(adapter, ctx, name, value, false);

    public static ValueReference<TContext, TType, TValue> CreateVoidReturnLiteral<TContext, TType, TValue>(
      [NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter, [NotNull] TContext ctx, [NotNull] string name)
      where TContext : EvaluationContext where TType : class where TValue : class =>
      new LiteralValueReference<TContext, TType, TValue>(adapter, ctx, name, null, true);
  }
}
