/*
 * Defines the operations an IL interpreter needs against a debuggee, generic over the debugger's
 * own value type. The operations cover locals, arguments, fields, array elements and raw memory,
 * creating strings, objects, arrays and delegates, boxing, and calling methods. Members that touch
 * generic types take a substitution map from generic parameters to concrete metadata types so
 * implementations can resolve them. InterpreterContextBase holds the evaluation context,
 * arithmetic helper and metadata loader that implementations share, and leaves nearly every
 * operation abstract. It supplies defaults for simplified instance calls, boxing of a 'this' value
 * and the invocation permission check, plus two metadata helpers. InterpreterContextEx adds
 * conversion of a value to a primitive of a chosen element type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
	/// <summary>
	/// TValue is the debugger's handle for a debuggee value; the interface fixes no representation
	/// for it, and InterpreterContextBase narrows it to reference types.
	/// </summary>
	public interface IInterpreterContext<TValue>
	{
		IMetadataType[] GetFrameGenericTypeArguments();
		IMetadataType[] GetFrameGenericMethodArguments();
		TValue GetLocal(int index);
		void SetLocal(int index, TValue value);
		void SetByRefLocalPointerToValue(int index, TValue value);
		long GetValueAddress(TValue value);
		TValue GetArgument(int index);
		void SetArgument(int index, TValue value);
		TValue CreateStringValue(string value);
		TValue CreatePrimitiveValue(object value);
		bool TargetIs64Bit { get; }
		IClrArithmetic ClrArithmetic { get; }
		/// <summary>
		/// InterpreterContextEx.AsPrimitive discards the isPointerAddress flag and passes the
		/// returned object straight to ClrArithmetic.Conv.
		/// </summary>
		object AsPrimitive(TValue value, out bool isPointerAddress);
		string AsString(TValue value);
		bool IsZeroOrNull(TValue value);
		void FillZeros(TValue value);
		bool IsNull(TValue value);
		TValue CreateNullReference();
		TValue CreateNullReference(IMetadataType type, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

		TValue CopyValueFromMemory(long address, ElementType elementType);

		TValue CopyValueFromMemory(
			long address,
			IMetadataType metadataType,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

		bool IsReferenceValue(TValue value);
		ulong GetReferenceAddress(TValue referenceValue);

		TValue GetReferenceFromAddress(long address);
		void CopyValueToMemory(long address, TValue value, ElementType elementType);

		void CopyValueToMemory(
			long address,
			TValue value,
			IMetadataType metadataType,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

		void WriteReferenceAddressToMemory(long address, TValue value);

		TValue NewObject(
			MethodSpecification ctor,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
			params TValue[] args);

		TValue NewObjectNoConstructor(
			IMetadataType metadataType,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

		TValue GetFieldValue(
			FieldSpecification fieldSpecification,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
			TValue objRef);

		void SetFieldValue(
			FieldSpecification fieldSpecification,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
			TValue objRef,
			TValue valueToSet);

		TValue GetStaticFieldValue(
			FieldSpecification fieldSpecification,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

		void SetStaticFieldValue(
			FieldSpecification fieldSpecification,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
			TValue valueToSet);

		TValue NewSzArray(
			IMetadataType elementType,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
			int size);

		uint GetArrayLength(TValue arrayValue);

		TValue CallMethod(
			MethodInstantiation methodInstantiation,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
			TValue[] args);

		/// <summary>
		/// InterpreterContextBase answers false with returnValue left at default unless a derived
		/// class overrides it, so an implementation need not support this path.
		/// </summary>
		bool TryPerformSimplifiedInstanceCall(
			MethodInstantiation methodInstantiation,
			TValue thisArg,
			TValue[] args,
			bool virtualCall,
			out TValue returnValue);

		TValue Box(
			TValue value,
			IMetadataType reinterpretAsType,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

		/// <summary>
		/// InterpreterContextBase returns values that IsReferenceValue accepts unchanged and passes
		/// every other value to Box.
		/// </summary>
		TValue BoxThis(
			TValue value,
			IMetadataType reinterpretAsType,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

		TValue NormalizeReturnValue(
			IMetadataType returnType,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
			TValue returnValue);

		int GetLocalsCount();

		IMetadataType GetValueMetadataType(TValue value);

		TValue GetArrayElement(TValue arrayReference, params int[] indices);
		void SetArrayElement(TValue arrayReference, TValue newValue, params int[] indices);

		TValue Unbox(
			IMetadataType metadataType,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
			TValue value);

		void CopyTo(
			TValue source,
			TValue dest);

		ISet<IMetadataType> GetComInterfaces(TValue value);

		TValue GetTypeObject(
			IMetadataType metadataType,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

		TValue GetMethodInfo(
			MethodInstantiation method,
			IMetadataType genericType,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

		TValue GetFieldInfo(
			FieldSpecification field,
			IMetadataType genericType,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

		TValue GetMethodAddress(
			MethodInstantiation methodInstantiation,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

		TValue CreateDelegateValue(
			MethodInstantiation targetMethod,
			IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
			IMetadataClassType delegateType,
			TValue targetObjectCanBeNull);

		/// <summary>
		/// InterpreterContextBase forwards this check to
		/// EvaluationContext.AssertMethodEvaluationAllowed.
		/// </summary>
		void AssertTargetInvokeAllowed();

		/// <summary>
		/// Unlike the other members, this one takes a concrete Dictionary for the substitution
		/// rather than IDictionary, so callers must hold that exact type.
		/// </summary>
		uint SizeOf(
			IMetadataClassType metadataType,
			Dictionary<IMetadataGenericArgument, IMetadataType> substitution);

		bool CanBeTreatedAsAddress(TValue originValue);

		TValue GetUserObject(string name);

		TValue DereferenceByRef(TValue value);

		bool IsByRef(TValue value);
	}

	/// <summary>
	/// The class constraint on TValue makes default(TValue) null, which is what the default
	/// TryPerformSimplifiedInstanceCall hands back. TContext ties an implementation to an
	/// EvaluationContext subtype, whose permission check AssertTargetInvokeAllowed uses.
	/// </summary>
	public abstract class InterpreterContextBase<TContext, TValue> : IInterpreterContext<TValue>
		where TContext : EvaluationContext
		where TValue : class
	{
		protected const string DirectWriteOperationsNotSupportedMessage = "Direct write operations into memory are not supported";

		protected TContext EvaluationContext { get; }
		public IClrArithmetic ClrArithmetic { get; }

		/// <summary>
		/// Defaults to the bitness of the process running this code, per
		/// Environment.Is64BitProcess; derived classes can override it to report the debuggee's
		/// bitness.
		/// </summary>
		public virtual bool TargetIs64Bit => Environment.Is64BitProcess;

		protected MetadataLoader MetadataLoader { get; }

		/// <summary>
		/// Stores the three dependencies as given, with no null checks, so a missing dependency
		/// surfaces only when a member that uses it runs.
		/// </summary>
		protected InterpreterContextBase(TContext evaluationContext, IClrArithmetic clrArithmetic, MetadataLoader metadataLoader)
		{
			EvaluationContext = evaluationContext;
			ClrArithmetic = clrArithmetic;
			MetadataLoader = metadataLoader;
		}

		public abstract IMetadataType[] GetFrameGenericTypeArguments();
		public abstract IMetadataType[] GetFrameGenericMethodArguments();
		public abstract TValue GetLocal(int index);
		public abstract void SetLocal(int index, TValue value);
		public abstract void SetByRefLocalPointerToValue(int index, TValue value);
		public abstract long GetValueAddress(TValue value);
		public abstract TValue GetArgument(int index);
		public abstract void SetArgument(int index, TValue value);
		public abstract TValue CreateStringValue(string value);
		public abstract TValue CreatePrimitiveValue(object value);
		public abstract object AsPrimitive(TValue value, out bool isPointerAddress);
		public abstract string AsString(TValue value);
		public abstract bool IsZeroOrNull(TValue value);
		public abstract void FillZeros(TValue value);
		public abstract bool IsNull(TValue value);
		public abstract TValue CreateNullReference();
		public abstract TValue CreateNullReference(IMetadataType type, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);
		public abstract TValue CopyValueFromMemory(long address, ElementType elementType);

		public abstract TValue CopyValueFromMemory(
			long address,
			IMetadataType metadataType,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution);

		public abstract bool IsReferenceValue(TValue value);
		public abstract ulong GetReferenceAddress(TValue referenceValue);
		public abstract TValue GetReferenceFromAddress(long address);
		public abstract void CopyValueToMemory(long address, TValue value, ElementType elementType);

		public abstract void CopyValueToMemory(
			long address,
			TValue value,
			IMetadataType metadataType,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution);

		public abstract void WriteReferenceAddressToMemory(long address, TValue value);

		public abstract TValue NewObject(
			MethodSpecification ctor,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution,
			TValue[] args);
		public abstract TValue NewObjectNoConstructor(
			IMetadataType metadataType,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution);
		public abstract TValue GetFieldValue(
			FieldSpecification fieldSpecification,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution,
			TValue objRef);

		public abstract void SetFieldValue(
			FieldSpecification fieldSpecification,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution,
			TValue objRef,
			TValue valueToSet);

		public abstract TValue GetStaticFieldValue(
			FieldSpecification fieldSpecification,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution);

		public abstract void SetStaticFieldValue(
			FieldSpecification fieldSpecification,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution,
			TValue valueToSet);

		public abstract TValue NewSzArray(
			IMetadataType elementType,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution,
			int size);

		public abstract uint GetArrayLength(TValue arrayValue);

		public abstract TValue CallMethod(
			MethodInstantiation methodInstantiation,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution,
			TValue[] args);

		public virtual bool TryPerformSimplifiedInstanceCall(
			MethodInstantiation methodInstantiation,
			TValue thisArg,
			TValue[] args,
			bool virtualCall,
			out TValue returnValue)
		{
			// With TValue constrained to class, default here is null; callers must check the
			// returned bool rather than the value.
			returnValue = default;
			return false;
		}

		public abstract TValue Box(
			TValue value,
			IMetadataType reinterpretAsType,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution);

		public virtual TValue BoxThis(
			TValue value,
			IMetadataType reinterpretAsType,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution)
		{
			// A reference value is already usable as an object 'this', so it is returned as is.
			// Boxing it again would wrap the reference itself instead of the object it points to.
			if (IsReferenceValue(value))
			{
				return value;
			}

			// Only non-reference values reach here; they are boxed as reinterpretAsType, resolved
			// through the substitution.
			return Box(value, reinterpretAsType, substitution);
		}

		public abstract TValue NormalizeReturnValue(
			IMetadataType returnType,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution,
			TValue returnValue);

		public abstract int GetLocalsCount();
		public abstract IMetadataType GetValueMetadataType(TValue value);
		public abstract TValue GetArrayElement(TValue arrayReference, params int[] indices);
		public abstract void SetArrayElement(TValue arrayReference, TValue newValue, params int[] indices);

		public abstract TValue Unbox(
			IMetadataType metadataType,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution,
			TValue value);

		public abstract void CopyTo(TValue source, TValue dest);
		public abstract ISet<IMetadataType> GetComInterfaces(TValue value);

		public abstract TValue GetTypeObject(
			IMetadataType metadataType,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution);

		public abstract TValue GetMethodInfo(
			MethodInstantiation method,
			IMetadataType genericType,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution);

		public abstract TValue GetFieldInfo(
			FieldSpecification field,
			IMetadataType genericType,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution);

		public abstract TValue GetMethodAddress(
			MethodInstantiation methodInstantiation,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution);

		public abstract TValue CreateDelegateValue(
			MethodInstantiation targetMethod,
			IDictionary<IMetadataGenericArgument,IMetadataType> substitution,
			IMetadataClassType delegateType,
			TValue targetObjectCanBeNull);

		public virtual void AssertTargetInvokeAllowed()
		{
			// Overriding AssertTargetInvokeAllowed changes whether target invocations are checked
			// at all, because this is the only place the base consults the evaluation context.
			EvaluationContext.AssertMethodEvaluationAllowed();
		}

		public abstract uint SizeOf(
			IMetadataClassType metadataType,
			Dictionary<IMetadataGenericArgument, IMetadataType> substitution);

		public abstract bool CanBeTreatedAsAddress(TValue originValue);
		public abstract TValue GetUserObject(string name);
		public abstract TValue DereferenceByRef(TValue value);
		public abstract bool IsByRef(TValue value);

		/// <summary>
		/// Maps a metadata type to an element type code for the memory copy and element-type
		/// overloads. ToElementType yields ElementType.End for a type with no direct code; such a
		/// type becomes ValueType when IsValueType reports true, and Class otherwise.
		/// </summary>
		protected ElementType GetElementType(IMetadataType metadataType)
		{
			var elementType = metadataType.ToElementType();
			if (elementType != ElementType.End)
			{
				return elementType;
			}

			return metadataType.IsValueType() ? ElementType.ValueType : ElementType.Class;
		}

		/// <summary>
		/// Finds System.Array through the loader's well-known type for ElementType.Array. It then
		/// looks for the CreateInstance overload taking a System.Type and a parameter that IsInt
		/// accepts. The first method matching all four conditions is returned, so other
		/// CreateInstance overloads with different arity or parameter types are passed over.
		/// </summary>
		protected IMetadataMethod GetArrayCreateInstanceMethod()
		{
			var arrayType = MetadataLoader.GetWellKnownType(ElementType.Array);
			var createInstance = arrayType.GetMethods().FirstOrDefault(method =>
				method.Name == "CreateInstance"
				&& method.Parameters.Length == 2
				&& method.Parameters[0].Type.FullName == "System.Type"
				&& method.Parameters[1].Type.IsInt());

			// VerificationError wraps a VerificationException in an ExpectedInterpreterException,
			// so ILEvaluator reports this failure as an exception raised by the evaluated code,
			// not as an internal error.
			if (createInstance == null)
			{
				throw InterpreterErrors.VerificationError("Failed to find method System.Array.CreateInstance");
			}

			return createInstance;
		}
	}

	public static class InterpreterContextEx
	{
		/// <summary>
		/// Reads the raw primitive, ignoring whether it was a pointer address, and converts it to
		/// the requested element type with the context's ClrArithmetic.Conv.
		/// </summary>
		public static object AsPrimitive<TValue>(this IInterpreterContext<TValue> context, TValue value, ElementType elementType)
		{
			var primitive = context.AsPrimitive(value, out _);
			return context.ClrArithmetic.Conv(primitive, elementType);
		}
	}
}
