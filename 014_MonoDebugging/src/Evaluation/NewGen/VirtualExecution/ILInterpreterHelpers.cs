/*
 * Shared scaffolding for the IL interpreter. It defines an abstract context that each debugger
 * back end fills in with value, memory, field, array and call operations, an extension for
 * primitive conversion, and the exception types the interpreter raises. The InterpreterErrors
 * factories build exceptions but do not throw them, so call sites write throw
 * InterpreterErrors.X(...). The type of exception decides how ILEvaluator reports it: an
 * ExpectedInterpreterException shows the wrapped exception, an InternalInterpreterException is
 * logged as a warning, and any other InterpreterException becomes a plain evaluator error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
  /// <summary>
  /// Base for back-end-specific interpreter contexts. It keeps the evaluation context, the
  /// arithmetic helper and the metadata loader for subclasses, and implements a few operations on
  /// top of the abstract ones.
  /// </summary>
  public abstract class InterpreterContextBase<TContext, TValue> : IInterpreterContext<TValue>
    where TContext : EvaluationContext where TValue : class
  {
    protected TContext EvaluationContext { get; }
    public IClrArithmetic ClrArithmetic { get; }
    /// <summary>
    /// By default this reports the bitness of the debugger process itself. It is virtual so a back
    /// end can override it when the target's bitness differs.
    /// </summary>
    public virtual bool TargetIs64Bit => Environment.Is64BitProcess;

    protected MetadataLoader MetadataLoader { get; }

    protected InterpreterContextBase(TContext evaluationContext, IClrArithmetic clrArithmetic, MetadataLoader metadataLoader)
    {
      EvaluationContext = evaluationContext;
      ClrArithmetic = clrArithmetic;
      MetadataLoader = metadataLoader;
    }

    /// <summary>
    /// The substitution dictionaries taken by many of these members map generic parameters to the
    /// concrete types of the current instantiation.
    /// </summary>
    public abstract IMetadataType[] GetFrameGenericTypeArguments();
    public abstract IMetadataType[] GetFrameGenericMethodArguments();
    public abstract TValue GetLocal(int index);
    public abstract void SetLocal(int index, TValue value);
    public abstract TValue GetLocalAddress(int index);
    public abstract TValue GetValueAddress(TValue value);
    public abstract TValue GetArgument(int index);
    public abstract void SetArgument(int index, TValue value);
    public abstract TValue CreateStringValue(string value);
    public abstract TValue CreatePrimitiveValue(object value);
    /// <summary>
    /// Besides the primitive value, this reports through the out parameter whether the value is a
    /// pointer address.
    /// </summary>
    public abstract object AsPrimitive(TValue value, out bool isPointerAddress);
    public abstract string AsString(TValue value);
    public abstract bool IsZeroOrNull(TValue value);
    public abstract void FillZeros(TValue value);
    public abstract bool IsNull(TValue value);
    public abstract TValue CreateNullReference();
    public abstract TValue CreateNullReference(IMetadataType type, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);
    public abstract TValue CopyValueFromMemory(long address, ElementType elementType);
    public abstract TValue CopyValueFromMemory(long address, IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);
    public abstract bool IsReferenceValue(TValue value);
    public abstract ulong GetReferenceAddress(TValue referenceValue);
    public abstract TValue GetReferenceFromAddress(long address);
    public abstract void CopyValueToMemory(TValue address, TValue value, ElementType elementType);
    public abstract void CopyValueToMemory(TValue address, TValue value, IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);
    public abstract void SetReferenceToAddress(TValue address, TValue value);
    public abstract TValue NewObject(MethodSpecification ctor, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue[] args);
    public abstract TValue NewObjectNoConstructor(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);
    public abstract TValue GetFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue objRef);
    public abstract void SetFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue objRef, TValue valueToSet);
    public abstract TValue GetStaticFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);
    public abstract void SetStaticFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue valueToSet);
    public abstract TValue NewSzArray(IMetadataType elementType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, int size);
    public abstract uint GetArrayLength(TValue arrayValue);
    public abstract TValue CallMethod(MethodInstantiation methodInstantiation, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue[] args);
    public abstract TValue Box(TValue value, IMetadataType reinterpretAsType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);
    public abstract TValue NormalizeReturnValue(IMetadataType returnType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue returnValue);
    public abstract int GetLocalsCount();
    public abstract IMetadataType GetValueMetadataType(TValue value);
    public abstract TValue GetArrayElement(TValue arrayReference, params int[] indices);
    public abstract void SetArrayElement(TValue arrayReference, TValue newValue, params int[] indices);
    public abstract TValue Unbox(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue value);
    public abstract void CopyTo(TValue source, TValue dest);
    public abstract ISet<IMetadataType> GetComInterfaces(TValue value);
    public abstract TValue GetTypeObject(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);
    public abstract TValue GetMethodAddress(MethodInstantiation methodInstantiation, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    public abstract TValue CreateDelegateValue(MethodInstantiation targetMethod, IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      IMetadataClassType delegateType,
      TValue targetObjectCanBeNull);

    public abstract uint SizeOf(IMetadataClassType metadataType, Dictionary<IMetadataGenericArgument, IMetadataType> substitution);
    public abstract bool CanBeTreatedAsAddress(TValue originValue);
    public abstract TValue GetUserObject(string name);

    /// <summary>
    /// Reference values are returned as they are. Only non-reference values go through Box with the
    /// requested type.
    /// </summary>
    public virtual TValue BoxThis(TValue value, IMetadataType reinterpretAsType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      if (IsReferenceValue(value)) return value; //already boxed
      return Box(value, reinterpretAsType, substitution);
    }

    #region Inheritance

    public virtual void AssertTargetInvokeAllowed()
    {
      // Called before a real method is invoked in the target, letting the evaluation context
      // reject the call.
      EvaluationContext.AssertMethodEvaluationAllowed();
    }

    /// <summary>
    /// ElementType.End means ToElementType found no direct element type. The value-type check then
    /// picks between VALUETYPE and CLASS, so a struct gives VALUETYPE and any reference type gives
    /// CLASS.
    /// </summary>
    protected ElementType GetElementType(IMetadataType metadataType)
    {
      var elementType = metadataType.ToElementType();
      if (elementType != ElementType.End) return elementType;
      if (!MetadataHelpers.IsValueType(metadataType)) return ElementType.CLASS;
      return ElementType.VALUETYPE;
    }

    protected IMetadataMethod GetArrayCreateInstanceMethod()
    {
      var arrayTypeInfo = MetadataLoader.GetWellKnownType(ElementType.Array);
      // Picks the overload that takes exactly two parameters, System.Type and an integer type,
      // ignoring the other CreateInstance overloads.
      var method = arrayTypeInfo.GetMethods().FirstOrDefault(method =>
        method.Name == "CreateInstance" &&
        method.Parameters.Length == 2 &&
        method.Parameters[0].Type.FullName == "System.Type" &&
        MetadataHelpers.IsInt(method.Parameters[1].Type));
      if (method == null)
      {
        // A VerificationError is an expected interpreter exception, so ILEvaluator reports it to
        // the user as a thrown System.Security.VerificationException.
        throw InterpreterErrors.VerificationError("Failed to find method System.Array.CreateInstance");
      }

      return method;
    }

    #endregion
  }

  public static class InterpreterContextEx
  {
    /// <summary>
    /// Converts the raw primitive to the requested element type through ClrArithmetic.Conv and
    /// drops the pointer-address flag.
    /// </summary>
    public static object AsPrimitive<TValue>(this IInterpreterContext<TValue> context, TValue value, ElementType elementType)
    {
      var asPrimitive = context.AsPrimitive(value, out var isPointerAddress);
      // isPointerAddress doesn't matter
      return context.ClrArithmetic.Conv(asPrimitive, elementType);
    }
  }

  public static class InterpreterErrors
  {
    [MustUseReturnValue]
    public static Exception NotImplemented(string message)
    {
      // These become NotSupportedYetException, which ILEvaluator reports as an ordinary evaluator
      // error.
      return new NotSupportedYetException(message);
    }

    [MustUseReturnValue]
    internal static Exception NotImplemented(Instruction instruction)
    {
      // The message names the instruction by its opcode value.
      return NotImplemented($"'{instruction.Code.Value}' instruction is not implemented yet");
    }

    [MustUseReturnValue]
    public static Exception ExpectedException(Exception exception)
    {
      // Wraps an exception that should reach the user as if the evaluated code had thrown it.
      return new ExpectedInterpreterException(exception);
    }

    [MustUseReturnValue]
    public static Exception InternalError(string message)
    {
      return new InternalInterpreterException(message);
    }

    [MustUseReturnValue]
    public static Exception VerificationError(string message)
    {
      // Even verification failures are reported as expected exceptions, surfacing to the user as
      // System.Security.VerificationException.
      return new ExpectedInterpreterException(new System.Security.VerificationException(message));
    }

    [MustUseReturnValue]
    public static Exception InvalidStateError(string message)
    {
      return new InvalidDebuggeeStateException(message);
    }

    [MustUseReturnValue]
    public static Exception UnsupportedRuntimeError_SizeOf()
    {
      // This and the default UnsupportedRuntimeError produce the same exception type as
      // InvalidStateError; only the message differs.
      return UnsupportedRuntimeError("'SizeOf' instruction is not supported in this version of the runtime");
    }

    [MustUseReturnValue]
    public static Exception UnsupportedRuntimeError(string message = "This operation is not supported in this version of the runtime")
    {
      return new InvalidDebuggeeStateException(message);
    }

    [MustUseReturnValue]
    public static Exception LocalVariableAccessError(int index)
    {
      return InvalidStateError($"Local variable on slot {index} is not available");
    }

    public static Exception ArgumentAccessError(int index)
    {
      return InvalidStateError($"Argument on index {index} is not available");
    }

    public static Exception MemoryReadError(long address)
    {
      // Lowercase hex padded to at least eight digits: address 4096 gives 0x00001000, and a wider
      // address prints all of its digits.
      return InvalidStateError($"Failed to read memory at address 0x{address:x8}");
    }
  }

  /// <summary>
  /// Root of every exception ILEvaluator translates. Any other exception type escapes evaluation
  /// untranslated.
  /// </summary>
  public class InterpreterException : Exception
  {
    public InterpreterException()
    {
    }

    public InterpreterException(string message)
      : base(message)
    {
    }
  }

  /// <summary>
  /// Used when the target cannot provide what the interpreter needs, such as an unreadable local,
  /// argument or memory location, or an unsupported runtime operation.
  /// </summary>
  public class InvalidDebuggeeStateException : InterpreterException
  {
    public InvalidDebuggeeStateException(string message)
      : base(message)
    {
    }
  }

  /// <summary>
  /// Logged as a warning by ILEvaluator and shown with a "Debugger internal error" prefix.
  /// </summary>
  public class InternalInterpreterException : InterpreterException
  {
    public InternalInterpreterException(string message)
      : base(message)
    {
    }
  }

  public class NotSupportedYetException : InterpreterException
  {
    public NotSupportedYetException(string message)
      : base(message)
    {
    }
  }

  /// <summary>
  /// Exceptions related to a wrong evaluated expression (eg, invalid method call)
  /// </summary>
  public class ExpectedInterpreterException : InterpreterException
  {
    /// <summary>
    /// ILEvaluator reads the type and message from this property, not from this wrapper, whose own
    /// message is left at the default.
    /// </summary>
    public Exception RealException { get; }

    public ExpectedInterpreterException(Exception realException)
    {
      RealException = realException;
    }
  }
}
