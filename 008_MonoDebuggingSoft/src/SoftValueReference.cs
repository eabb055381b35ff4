/*
 * Each reference reads and writes one debuggee value: the frame's this, a local or parameter, an
 * array element, or a property. Reads and writes go through the frame, the array mirror or calls
 * made in the debuggee. All of them share the adaptor and the evaluation context. The context
 * carries the frame, the session and the options. It can be swapped for one bound to another
 * application domain.
 */
using JetBrains.Annotations;
using Mono.Debugger.Soft;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// A place a soft-debugger value is read from (a field, this, a local).
  /// </summary>
  public abstract class SoftValueReference : ValueReference<SoftEvaluationContext, TypeMirror, Value>
  {
    protected SoftValueReference([NotNull] SoftDebuggerAdaptor adapter, [NotNull] SoftEvaluationContext ctx) : base(adapter, ctx)
    {
    }

    /// <summary>
    /// Narrows the base adaptor to the soft one; the cast holds because the only constructor takes
    /// a SoftDebuggerAdaptor.
    /// </summary>
    [NotNull] public new SoftDebuggerAdaptor Adapter => (SoftDebuggerAdaptor) base.Adapter;

    /// <summary>A value of an object in another application domain is read in that domain.</summary>
    protected void EnsureContextHasDomain([NotNull] AppDomainMirror domain)
    {
      // Domains are compared by Id, and the context is replaced only when the Ids differ, so
      // repeated calls for the same domain keep the current context.
      if (Context.Domain.Id != domain.Id)
        Context = Context.WithDomain(domain);
    }
  }

  /// <summary>The frame's this.</summary>
  public class ThisValueReference : SoftValueReference
  {
    private readonly ObjectValueFlags myFlags;

    public ThisValueReference([NotNull] SoftDebuggerAdaptor adapter, [NotNull] SoftEvaluationContext ctx, ObjectValueFlags flags) : base(adapter, ctx)
    {
      myFlags = flags;
    }

    public override Value Value
    {
      get => Context.Frame.GetThis();
      set => Context.Frame.SetThis(value);
    }

    public override string Name => "this";
    public override TypeMirror Type => Context.Frame.Method.DeclaringType;
    public override ObjectValueFlags Flags => myFlags;
  }

  /// <summary>A local variable or parameter of the frame.</summary>
  public class VariableValueReference : SoftValueReference
  {
    private readonly LocalVariable myLocal;
    private readonly ParameterInfoMirror myParameter;

    /// <summary>
    /// Each constructor sets exactly one of myLocal and myParameter, and every member below picks
    /// its branch by whether myLocal is null.
    /// </summary>
    public VariableValueReference([NotNull] SoftDebuggerAdaptor adapter, [NotNull] SoftEvaluationContext ctx, [NotNull] LocalVariable local)
      : base(adapter, ctx)
    {
      myLocal = local;
    }

    public VariableValueReference([NotNull] SoftDebuggerAdaptor adapter, [NotNull] SoftEvaluationContext ctx, [NotNull] ParameterInfoMirror parameter)
      : base(adapter, ctx)
    {
      myParameter = parameter;
    }

    public override Value Value
    {
      get => myLocal != null ? Context.Frame.GetValue(myLocal) : Context.Frame.GetValue(myParameter);
      set
      {
        if (myLocal != null)
          Context.Frame.SetValue(myLocal, value);
        else
          Context.Frame.SetValue(myParameter, value);
        // Only local and parameter writes bump the session's debuggee timestamp, after the value
        // is stored, recording that debuggee state has changed.
        Context.Session.IncrementDebuggeeTimestamp();
      }
    }

    /// <summary>
    /// For a parameter, myLocal is null, so ?. yields null and the parameter's name or type is used
    /// instead.
    /// </summary>
    public override string Name => myLocal?.Name ?? myParameter.Name;
    public override TypeMirror Type => myLocal?.Type ?? myParameter.ParameterType;
    public override ObjectValueFlags Flags => myLocal != null ? ObjectValueFlags.LocalVariable : ObjectValueFlags.Parameter;
  }

  /// <summary>An element of an array, by its flat index.</summary>
  public class ArrayElementReference : SoftValueReference
  {
    private readonly ArrayMirror myArray;
    private readonly int myIndex;

    public ArrayElementReference([NotNull] SoftDebuggerAdaptor adapter, [NotNull] SoftEvaluationContext ctx, [NotNull] ArrayMirror array, int index)
      : base(adapter, ctx)
    {
      myArray = array;
      myIndex = index;
    }

    public override Value Value
    {
      // The index is flat across all dimensions, and GetValues reads a run of one element. For
      // example, index 3 reads the single element at flat position 3.
      get => myArray.GetValues(myIndex, 1)[0];
      set => myArray.SetValues(myIndex, new[] {value});
    }

    /// <summary>
    /// Index 3 gives the name "[3]".
    /// </summary>
    public override string Name => "[" + myIndex + "]";
    public override TypeMirror Type => myArray.Type.GetElementType();
    public override ObjectValueFlags Flags => ObjectValueFlags.Variable;
  }

  /// <summary>A property without arguments, read by calling its getter in the debuggee (where the options allow calls).</summary>
  public class PropertyValueReference : SoftValueReference
  {
    private readonly PropertyInfoMirror myProperty;
    private readonly Value myObject;
    private readonly TypeMirror myDeclaringType;

    public PropertyValueReference([NotNull] SoftDebuggerAdaptor adapter, [NotNull] SoftEvaluationContext ctx, [NotNull] PropertyInfoMirror property,
      [CanBeNull] Value obj, [NotNull] TypeMirror declaringType) : base(adapter, ctx)
    {
      myProperty = property;
      myDeclaringType = declaringType;
      // For a static getter the instance is dropped, so the call below targets the declaring type.
      // If there is no getter, ?. gives null, the comparison is false and obj is kept.
      myObject = property.GetGetMethod(true)?.IsStatic == true ? null : obj;
    }

    public override Value Value
    {
      get
      {
        // Both the read and the write run code in the debuggee, so each first checks that the
        // context allows method calls.
        Context.AssertMethodEvaluationAllowed();
        var getter = myProperty.GetGetMethod(true);
        // A static property has no instance, so the call is made on the declaring type's mirror
        // instead.
        var owner = myObject ?? (Mirror) myDeclaringType;
        var call = new SoftMethodCall(Adapter.Logger, Context, getter, owner, Adapter.EmptyValueArray, false);
        // The call blocks until it finishes or the options' member-evaluation timeout runs out.
        var result = (SoftOperationResult) Adapter.InvokeSync(call, Context.Options.MemberEvaluationTimeout);
        // If the getter threw in the debuggee, ThrowIfException raises it here. Otherwise its
        // return value is the property value.
        return result.ThrowIfException(Adapter, Context).Result;
      }
      set
      {
        Context.AssertMethodEvaluationAllowed();
        var setter = myProperty.GetSetMethod(true) ?? throw new EvaluatorException($"Property {Name} is read-only");
        var owner = myObject ?? (Mirror) myDeclaringType;
        var call = new SoftMethodCall(Adapter.Logger, Context, setter, owner, new[] {value}, false);
        ((SoftOperationResult) Adapter.InvokeSync(call, Context.Options.MemberEvaluationTimeout)).ThrowIfException(Adapter, Context);
      }
    }

    public override string Name => myProperty.Name;
    public override TypeMirror Type => myProperty.PropertyType;
    public override TypeMirror DeclaringType => myDeclaringType;

    public override ObjectValueFlags Flags
    {
      get
      {
        var getter = myProperty.GetGetMethod(true);
        // Visibility and static-ness are taken from the getter, and a property with no setter is
        // marked read-only. For example, a public static getter with no setter gives Property,
        // Public, Global and ReadOnly.
        var flags = ObjectValueFlags.Property | (getter.IsPublic ? ObjectValueFlags.Public : ObjectValueFlags.Private);
        if (getter.IsStatic)
          flags |= ObjectValueFlags.Global;
        if (myProperty.GetSetMethod(true) == null)
          flags |= ObjectValueFlags.ReadOnly;
        return flags;
      }
    }
  }
}
