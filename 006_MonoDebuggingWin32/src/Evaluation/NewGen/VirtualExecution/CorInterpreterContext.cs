/*
 * Maps the abstract operations of an IL interpreter onto the CLR debugging API (ICorDebug) for one
 * paused IL frame. It reads and writes locals, arguments, instance and static fields and array
 * elements. It creates null, primitive, string, array and uninitialized values, and runs methods
 * and constructors in the debuggee through the session's RuntimeInvoke. Metadata types are turned
 * into ICorDebugType through ConstructTypeForceLoadAssembly, which can load a generated assembly
 * into the debuggee when a type cannot be built. Field reads that fail because a type is not
 * loaded get one retry after forcing the load. Values crossing a call boundary are coerced by
 * ConvertIfNeeded, which reshapes primitive and enum values to the metadata type expected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Interop.WinApi;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Interop;
using JetBrains.Util.Logging;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;
using Mono.Debugging.Win32.Utils;
using Mono.Debugging.Win32.Utils.IntermediateLanguage;

namespace Mono.Debugging.Win32.Evaluation.NewGen.VirtualExecution
{
  internal class CorInterpreterContext : InterpreterContextBase<CorEvaluationContext, ICorDebugValue>
  {
    /// <summary>
    /// The evaluation context of the paused frame; it supplies the frame, the session and every
    /// debuggee-side helper used below.
    /// </summary>
    private readonly CorEvaluationContext myEvaluationContext;
    /// <summary>
    /// Used to create primitive and null values and to reach the thread, its process and its app
    /// domain.
    /// </summary>
    private readonly ICorDebugEval myEval;
    /// <summary>
    /// Assembly image loaded into the debuggee only when ConstructCorType cannot build a type; when
    /// null, such a type is reported as an internal error instead.
    /// </summary>
    [CanBeNull] private readonly byte[] myGeneratedAssembly;
    /// <summary>
    /// Source of the named values returned by GetUserObject.
    /// </summary>
    private readonly IUserObjects<CorEvaluationContext, ICorDebugType, ICorValue> myUserObjects;
    /// <summary>
    /// Type arguments of the frame, split in the constructor into the declaring type's arguments
    /// and the method's own arguments; both are passed to every ConstructCorType call so generic
    /// parameters resolve against this frame.
    /// </summary>
    private readonly ICorDebugType[] myGenericTypeArguments;
    private readonly ICorDebugType[] myGenericMethodArguments;
    /// <summary>
    /// Metadata forms of the two arrays above, computed once and returned as is by
    /// GetFrameGenericTypeArguments and GetFrameGenericMethodArguments.
    /// </summary>
    private readonly IMetadataType[] myMetadataGenericTypeArguments;
    private readonly IMetadataType[] myMetadataGenericMethodArguments;

    /// <summary>
    /// Queried from the evaluation context on each access rather than stored, so it always reflects
    /// the frame the context currently holds.
    /// </summary>
    private ICorDebugILFrame Frame => myEvaluationContext.Frame.QIStrong<ICorDebugILFrame>();

    /// <summary>
    /// Performs the numeric conversion step inside ConvertIfNeeded.
    /// </summary>
    private readonly ClrArithmetic myClrArithmetic = new ClrArithmetic();

    public CorInterpreterContext(
      CorEvaluationContext evaluationContext,
      IClrArithmetic clrArithmetic,
      ICorDebugEval eval,
      [CanBeNull] byte[] generatedAssembly,
      MetadataLoader metadataLoader,
      IUserObjects<CorEvaluationContext, ICorDebugType, ICorValue> userObjects) : base(evaluationContext,
      clrArithmetic, metadataLoader)
    {
      myEvaluationContext = evaluationContext;
      myEval = eval;
      myGeneratedAssembly = generatedAssembly;
      myUserObjects = userObjects;

      // The frame's type parameters come back as one flat sequence, declaring type's parameters
      // first and then the method's; the split below depends on that order.
      var corDebugILFrame = myEvaluationContext.Frame.QI<ICorDebugILFrame>();
      var corDebugFunction = corDebugILFrame.GetFunction();
      var typeArguments = corDebugILFrame.GetTypeParamEnumWithSkip(0);
      var methodInfo = CorMetadataUtil.GetMethodInfo(corDebugFunction, myEvaluationContext.Session);
      // Without method metadata the split count is unknown, so construction fails with a
      // verification error.
      if (methodInfo == null) throw InterpreterErrors.VerificationError("Failed to locate metadata of current frame method");

      // Example: method M<T> in class C<A, B> gives the sequence [A, B, T] and a count of 2, so
      // type arguments are [A, B] and method arguments are [T].
      var typeArgumentsCount = methodInfo.OwnerType.Type.GenericParameters.Length;

      myGenericTypeArguments = typeArguments.Take(typeArgumentsCount).ToArray();
      myGenericMethodArguments = typeArguments.Skip(typeArgumentsCount).ToArray();

      myMetadataGenericTypeArguments = myGenericTypeArguments.Select(type => CorMetadataUtil.GetMetadataType(type, myEvaluationContext.Session)).ToArray();
      myMetadataGenericMethodArguments = myGenericMethodArguments.Select(type => CorMetadataUtil.GetMetadataType(type, myEvaluationContext.Session)).ToArray();
    }

    /// <summary>
    /// Fails by assertion on any HRESULT error; the unsigned address is cast to long, the address
    /// type used by the interpreter.
    /// </summary>
    private long AddressOfValue(ICorDebugValue value)
    {
      HResultsEx.AssertSucceeded(value.GetAddress(out var addr), "localVariable.GetAddress()");
      return (long) addr;
    }

    /// <summary>
    /// The callback is handed to ConstructCorType and receives the type it could not build; loading
    /// the generated assembly is the only recovery step offered.
    /// </summary>
    private ICorDebugType ConstructTypeForceLoadAssembly(IMetadataType metadataType)
    {
      var corType = CorMetadataUtil.ConstructCorType(metadataType, myGenericTypeArguments, myGenericMethodArguments, myEvaluationContext, type =>
      {
        if (myGeneratedAssembly == null) throw InterpreterErrors.InternalError($"Failed to load type '{type}'");
        // Loading an assembly runs code in the debuggee, so the context must permit method
        // evaluation first.
        myEvaluationContext.AssertMethodEvaluationAllowed();
        var adaptor = myEvaluationContext.Session.Adapter;
        var value = adaptor.Session.DebuggingHelper.LoadAssembly(myEvaluationContext, myGeneratedAssembly);
      });

      return corType;
    }

    /// <summary>
    /// Called by GetFieldValue and GetStaticFieldValue between a failed read and its single retry;
    /// only the request for the type object matters here, its result is not kept.
    /// </summary>
    private void ForceLoadType(IMetadataClassType classType)
    {
      var typeObject = myEvaluationContext.Session.DebuggingHelper.GetTypeObject(myEvaluationContext, classType);
    }

    public override IMetadataType[] GetFrameGenericTypeArguments()
    {
      return myMetadataGenericTypeArguments;
    }

    public override IMetadataType[] GetFrameGenericMethodArguments()
    {
      return myMetadataGenericMethodArguments;
    }


    /// <summary>
    /// Maps CORDBG_E_IL_VAR_NOT_AVAILABLE to an interpreter error naming the index; any other
    /// failure trips the assertion.
    /// </summary>
    [NotNull]
    public override ICorDebugValue GetLocal(int index)
    {
      var hr = Frame.GetLocalVariable(index, out var localVariable);
      if (hr == (int) HResults.CORDBG_E_IL_VAR_NOT_AVAILABLE) throw InterpreterErrors.LocalVariableAccessError(index);
      HResultsEx.AssertSucceeded(hr, "myFrame.GetLocalVariable()");
      return localVariable;
    }

    /// <summary>
    /// When both the new value and the local are byrefs, the local is retargeted to the address the
    /// new value holds instead of copying bytes through it; every other case copies the value into
    /// the local's storage.
    /// </summary>
    public override void SetLocal(int index, ICorDebugValue value)
    {
      var localVariable = GetLocal(index);
      if (value.Type() == CorElementType.ELEMENT_TYPE_BYREF && localVariable.Type() == CorElementType.ELEMENT_TYPE_BYREF)
      {
        var corReferenceValue = value.QIStrong<ICorDebugReferenceValue>();
        HResultsEx.AssertSucceeded(corReferenceValue.GetValue(out var address), "");
        localVariable.QIStrong<ICorDebugReferenceValue>().SetByRefTo(address, myEvaluationContext.Session.CorProcess);
      }
      else
      {
        value.CopyTo(localVariable, true);
      }
    }

    /// <summary>
    /// Unlike SetLocal, the local is pointed at the storage of value itself, taken from
    /// value.GetAddress(), not at an address stored inside a byref.
    /// </summary>
    public override void SetByRefLocalPointerToValue(int index, ICorDebugValue value)
    {
      var localVariable = GetLocal(index);

      if (localVariable.Type() != CorElementType.ELEMENT_TYPE_BYREF) throw InterpreterErrors.InternalError($"The local variable {index} is not BYREF");

      var address = value.GetAddress();

      localVariable.SetByRefTo(address, myEvaluationContext.Session.CorProcess);
    }

    public override long GetValueAddress(ICorDebugValue value)
    {
      return AddressOfValue(value);
    }

    /// <summary>
    /// Mirrors GetLocal, with unavailable arguments mapped to an argument access error.
    /// </summary>
    public override ICorDebugValue GetArgument(int index)
    {
      var hr = Frame.GetArgument(index, out var argument);
      if (hr == (int) HResults.CORDBG_E_IL_VAR_NOT_AVAILABLE) throw InterpreterErrors.ArgumentAccessError(index);
      HResultsEx.AssertSucceeded(hr, "myFrame.GetArgument((uint) index, out argument)");
      return argument;
    }

    /// <summary>
    /// Always copies into the argument; there is no byref retargeting as in SetLocal.
    /// </summary>
    public override void SetArgument(int index, ICorDebugValue value)
    {
      var argument = GetArgument(index);
      value.CopyTo(argument, true);
    }

    /// <summary>
    /// An ELEMENT_TYPE_OBJECT value created with no class is an untyped null object reference.
    /// </summary>
    public override ICorDebugValue CreateNullReference()
    {
      HResultsEx.AssertSucceeded(myEval.CreateValue(CorElementType.ELEMENT_TYPE_OBJECT, null, out var value), "myEval.CreateValue(CorElementType.ELEMENT_TYPE_OBJECT, null, out value)");
      return value;
    }

    public override ICorDebugValue CreateStringValue(string value)
    {
      return myEvaluationContext.Session.NewString(myEvaluationContext, value);
    }

    /// <summary>
    /// The value is resolved to its string object first, then its characters are read through
    /// LpwstrHelper.
    /// </summary>
    public override string AsString(ICorDebugValue value)
    {
      var stringValue = value.GetRealObject<ICorDebugStringValue>(myEvaluationContext, false);
      return LpwstrHelper.GetString(stringValue.GetString, "LpwstrHelper.GetString failed", true);
    }

    /// <summary>
    /// References are tested for null and generic values for all-zero contents, so an I4 holding 0
    /// and a null string both give true; any other value kind is an invalid state.
    /// </summary>
    public override bool IsZeroOrNull(ICorDebugValue value)
    {
      ICorDebugReferenceValue corDebugReferenceValue;
      if ((corDebugReferenceValue = value.QI<ICorDebugReferenceValue>()) != null)
      {
        return corDebugReferenceValue.IsNull();
      }

      ICorDebugGenericValue corDebugGenericValue;
      if ((corDebugGenericValue = value.QI<ICorDebugGenericValue>()) != null)
      {
        return corDebugGenericValue.IsZeros();
      }

      throw InterpreterErrors.InvalidStateError($"Unexpected type if value {value.GetExactType()}");
    }

    /// <summary>
    /// References are set to address 0 and generic values zero-filled; any other value kind is left
    /// as it is.
    /// </summary>
    public override void FillZeros(ICorDebugValue value)
    {
      ICorDebugReferenceValue corDebugReferenceValue;
      if ((corDebugReferenceValue = value.QI<ICorDebugReferenceValue>()) != null)
      {
        HResultsEx.AssertSucceeded(corDebugReferenceValue.SetValue(0), "referenceValue.SetValue(0)");
        return;
      }

      ICorDebugGenericValue corDebugGenericValue;
      if ((corDebugGenericValue = value.QI<ICorDebugGenericValue>()) != null)
      {
        corDebugGenericValue.FillZeros();
      }
    }

    /// <summary>
    /// Stricter than IsZeroOrNull: only reference values are accepted, anything else is a
    /// verification error.
    /// </summary>
    public override bool IsNull(ICorDebugValue value)
    {
      ICorDebugReferenceValue corDebugReferenceValue;
      if ((corDebugReferenceValue = value.QI<ICorDebugReferenceValue>()) != null)
      {
        return corDebugReferenceValue.IsNull();
      }

      throw InterpreterErrors.VerificationError("Value is not a reference");
    }

    /// <summary>
    /// Builds the substituted type and lets ICorDebugEval2.CreateValueForType produce a value of
    /// exactly that type.
    /// </summary>
    public override ICorDebugValue CreateNullReference(IMetadataType type, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var corType = ConstructTypeForceLoadAssembly(type.SubstituteGenericArguments(substitution));
      HResultsEx.AssertSucceeded(myEval.QIStrong<ICorDebugEval2>().CreateValueForType(corType, out var value), "Could not create a NULL value for Type.");
      return value;
    }

    /// <summary>
    /// Creates a fresh value of the requested element type and overwrites its contents by reading
    /// target memory at address; a failed read becomes a memory read error naming the address.
    /// </summary>
    public override ICorDebugValue CopyValueFromMemory(long address, ElementType elementType)
    {
      var process = myEval.GetThread().GetProcess();

      HResultsEx.AssertSucceeded(myEval.CreateValue((CorElementType) elementType, null, out var value), "myEval.CreateValue((CorElementType) elementType, null, out var value)");

      var genericValue = value.GetRealObject<ICorDebugGenericValue>(myEvaluationContext, true);

      var hr = genericValue.ReadFromMemory(process, address);
      if (hr.FAILED()) throw InterpreterErrors.MemoryReadError(address);
      HResultsEx.AssertSucceeded(hr, "process.ReadMemory()");
      return value;
    }

    /// <summary>
    /// Same approach for a whole metadata type: an uninitialized instance is allocated without
    /// running a constructor and its bytes are then filled from memory.
    /// </summary>
    public override ICorDebugValue CopyValueFromMemory(long address, IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var corType = ConstructTypeForceLoadAssembly(metadataType.SubstituteGenericArguments(substitution));
      var value = NewObjectNoConstructor(corType);

      var genericValue = value.GetRealObject<ICorDebugGenericValue>(myEvaluationContext, true);

      var hr = genericValue.ReadFromMemory(myEval.GetThread().GetProcess(), address);
      if (hr.FAILED()) throw InterpreterErrors.MemoryReadError(address);
      HResultsEx.AssertSucceeded(hr, "process.ReadMemory()");
      return value;
    }

    public override bool IsReferenceValue(ICorDebugValue value)
    {
      return value.Is<ICorDebugReferenceValue>();
    }

    /// <summary>
    /// Returns the address held by the reference, not the address of the reference slot; a
    /// non-reference is an internal error.
    /// </summary>
    public override ulong GetReferenceAddress(ICorDebugValue referenceValue)
    {
      ICorDebugReferenceValue corReferenceValue;
      if ((corReferenceValue = referenceValue.QI<ICorDebugReferenceValue>()) != null)
      {
        HResultsEx.AssertSucceeded(corReferenceValue.GetValue(out var address), "corReferenceValue.GetValue(&address)");
        return address;
      }

      throw InterpreterErrors.InternalError("The value is not a reference");
    }

    /// <summary>
    /// Always throws; this context cannot produce a managed reference from a raw address.
    /// </summary>
    public override ICorDebugValue GetReferenceFromAddress(long address)
    {
      throw InterpreterErrors.InvalidStateError("Accessing a managed object by address is not supported");
    }

    /// <summary>
    /// Always throws, as do the two overloads below.
    /// </summary>
    public override void CopyValueToMemory(long address, ICorDebugValue value, ElementType elementType)
    {
      throw InterpreterErrors.NotImplemented("Direct write operations into memory are not supported");
    }

    public override void CopyValueToMemory(long address, ICorDebugValue value, IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      throw InterpreterErrors.NotImplemented("Direct write operations into memory are not supported");
    }

    public override void WriteReferenceAddressToMemory(long address, ICorDebugValue value)
    {
      throw InterpreterErrors.NotImplemented("Direct write operations into memory are not supported");
    }

    /// <summary>
    /// A constructor goes through the same call path as a method, with no method generic arguments;
    /// DoCallMethod treats constructors like static methods, so args carries no 'this'.
    /// </summary>
    public override ICorDebugValue NewObject(MethodSpecification ctor, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue[] args)
    {
      return DoCallMethod(ctor, substitution, EmptyArray<IMetadataType>.Instance, args);
    }

    /// <summary>
    /// Resolves objRef to its object value, builds the field's owner class with the substitution
    /// applied and reads the field by its metadata token; the three HRESULTs below lead to one
    /// forced type load and a single retry, and any remaining failure becomes an invalid state
    /// error.
    /// </summary>
    public override ICorDebugValue GetFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue objRef)
    {
      var typedVal = objRef.GetRealObject(myEvaluationContext, true);

      ICorDebugObjectValue objectValue;
      if ((objectValue = typedVal.QI<ICorDebugObjectValue>()) != null)
      {
        var ownerType = fieldSpecification.OwnerType.SubstituteGenericArguments(substitution);
        var corType = ConstructTypeForceLoadAssembly(ownerType);
        var corDebugClass = CorMetadataUtil.GetCorTypeClass(corType, myEvaluationContext);

        var hr = objectValue.GetFieldValue(corDebugClass, fieldSpecification.Field.Token.Value, out var fieldValue);

        if (hr.IsOneOfHResults(
          HResults.CORDBG_E_CLASS_NOT_LOADED, // Type not loaded
          HResults.E_FAIL,
          HResults.CORDBG_E_STATIC_VAR_NOT_AVAILABLE // Value is not initialized yet
        ))
        {
          ForceLoadType(ownerType);
          // objRef is resolved again after the forced load so the retry reads through a freshly
          // obtained object value.
          objectValue = objRef.GetRealObject<ICorDebugObjectValue>(myEvaluationContext, true);
          hr = objectValue.GetFieldValue(corDebugClass, fieldSpecification.Field.Token.Value, out fieldValue);
        }

        CorHResultUtil.ThrowIfFailed(hr, "Failed to read field", InterpreterErrors.InvalidStateError);

        HResultsEx.AssertSucceeded(hr, "objectValue.GetFieldValue(corDebugClass, fieldSpecification.Field.Token.Value, out var fieldValue)");

        return fieldValue;
      }

      throw InterpreterErrors.VerificationError("objRef is not object value");
    }

    /// <summary>
    /// Writes by copying into the value GetFieldValue returns, so the load-and-retry handling there
    /// also covers writes.
    /// </summary>
    public override void SetFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue objRef, ICorDebugValue valueToSet)
    {
      var fieldValue = GetFieldValue(fieldSpecification, substitution, objRef);
      valueToSet.CopyTo(fieldValue, true);
    }

    /// <summary>
    /// Same load-and-retry pattern as GetFieldValue, but the field is read from the constructed
    /// type and the current frame is passed along with the token.
    /// </summary>
    public override ICorDebugValue GetStaticFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var ownerType = fieldSpecification.OwnerType.SubstituteGenericArguments(substitution);
      var corType = ConstructTypeForceLoadAssembly(ownerType);

      var hr = corType.GetStaticFieldValue(fieldSpecification.Field.Token.Value, Frame, out var staticFieldValue);
      if (hr.IsOneOfHResults(
        HResults.CORDBG_E_CLASS_NOT_LOADED, // Type not loaded
        HResults.E_FAIL,
        HResults.CORDBG_E_STATIC_VAR_NOT_AVAILABLE // Value is not initialized yet
      ))
      {
        ForceLoadType(ownerType);
        hr = corType.GetStaticFieldValue(fieldSpecification.Field.Token.Value, Frame, out staticFieldValue);
      }

      CorHResultUtil.ThrowIfFailed(hr, "Failed to read static field", InterpreterErrors.InvalidStateError);

      HResultsEx.AssertSucceeded(hr, "corDebugClass.GetStaticFieldValue(fieldSpecification.Field.Token.Value, myFrame, out staticFieldValue)");

      return staticFieldValue;
    }

    /// <summary>
    /// Copies into the value returned by GetStaticFieldValue, reusing its retry handling.
    /// </summary>
    public override void SetStaticFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue valueToSet)
    {
      var fieldValue = GetStaticFieldValue(fieldSpecification, substitution);
      valueToSet.CopyTo(fieldValue, true);
    }

    /// <summary>
    /// Chooses one of three creation paths by the element type code: primitive arrays are created
    /// directly, string, class, array and object elements go through the constructed element type,
    /// and every other kind is created by invoking the method returned by
    /// GetArrayCreateInstanceMethod with the element's Type object and the length.
    /// </summary>
    public override ICorDebugValue NewSzArray(IMetadataType elementType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, int size)
    {
      elementType = elementType.SubstituteGenericArguments(substitution);
      // Substitution is applied before the code is taken, so a generic parameter is classified by
      // the type bound to it.
      var expectedElementType = (CorElementType) GetElementType(elementType);
      switch (expectedElementType)
      {
        case CorElementType.ELEMENT_TYPE_BOOLEAN:
        case CorElementType.ELEMENT_TYPE_CHAR:
        case CorElementType.ELEMENT_TYPE_I1:
        case CorElementType.ELEMENT_TYPE_U1:
        case CorElementType.ELEMENT_TYPE_I2:
        case CorElementType.ELEMENT_TYPE_U2:
        case CorElementType.ELEMENT_TYPE_I4:
        case CorElementType.ELEMENT_TYPE_U4:
        case CorElementType.ELEMENT_TYPE_I8:
        case CorElementType.ELEMENT_TYPE_U8:
        case CorElementType.ELEMENT_TYPE_R4:
        case CorElementType.ELEMENT_TYPE_R8:
          return myEvaluationContext.Session.NewArray(myEvaluationContext, expectedElementType, null, size);
        case CorElementType.ELEMENT_TYPE_STRING:
        case CorElementType.ELEMENT_TYPE_CLASS:
        case CorElementType.ELEMENT_TYPE_ARRAY:
        case CorElementType.ELEMENT_TYPE_SZARRAY:
        case CorElementType.ELEMENT_TYPE_OBJECT:
          var type = ConstructTypeForceLoadAssembly(elementType);

          return myEvaluationContext.Session.NewParametrizedArray(myEvaluationContext, type, size);
        default:
          var method = GetArrayCreateInstanceMethod();

          var value = myEvaluationContext.Session.DebuggingHelper.GetTypeObject(EvaluationContext, elementType).Value;

          // The int size becomes a debuggee primitive so it can be passed as a call argument.
          var lengthValue = CreatePrimitiveValue(size);

          return DoCallMethod(new MethodSpecification(method, null), substitution, EmptyArray<IMetadataType>.Instance, new[] {value, lengthValue});
      }
    }

    /// <summary>
    /// Reads the element count reported by the array value after resolving it to its real array
    /// object.
    /// </summary>
    public override uint GetArrayLength(ICorDebugValue arrayValue)
    {
      var corDebugArrayValue = arrayValue.GetRealObject<ICorDebugArrayValue>(myEvaluationContext, true);
      HResultsEx.AssertSucceeded(corDebugArrayValue.GetCount(out var size), "corDebugArrayValue.GetCount(&size)");
      return size;
    }

    public override ICorDebugValue CallMethod(MethodInstantiation methodInstantiation, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue[] args)
    {
      return DoCallMethod(methodInstantiation.MethodSpecification, substitution, methodInstantiation.GenericArguments, args);
    }

    /// <summary>
    /// Resolves the declaring type with the substitution, finds the function by token in that
    /// type's module, prepares arguments and invokes it; type arguments go to RuntimeInvoke as the
    /// declaring type's arguments followed by the method's own, the same order the constructor
    /// relies on when splitting frame parameters.
    /// </summary>
    private ICorDebugValue DoCallMethod(
      MethodSpecification specification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      IMetadataType[] methodInstantiationArgs,
      ICorDebugValue[] args)
    {
      var declaringType = specification.OwnerType.SubstituteGenericArguments(substitution);

      // Deferred: these types are only built at the final ToArray, after the arguments have been
      // prepared.
      var typeArgs = declaringType.Arguments.Select(t => ConstructTypeForceLoadAssembly(t));
      var corType = ConstructTypeForceLoadAssembly(declaringType);
      var corFunction = corType.GetCorTypeModule(myEvaluationContext).GetFunctionFromToken(specification.Method.Token.Value);

      var corFunctionRef = CorMethodCall.FunctionOrClass.FromFunction(corFunction);

      ICorDebugValue[] methodArgs;

      if (specification.Method.IsStatic || specification.Method.IsConstructor())
      {
        methodArgs = PrepareArguments(specification, methodInstantiationArgs, substitution, args);
      }
      else
      {
        // An instance call needs at least the 'this' value, so an empty argument array is an
        // internal error.
        if (args.Length < 1) throw InterpreterErrors.InternalError("'this' arguments is missing");

        var argsExceptThis = PrepareArguments(specification, methodInstantiationArgs, substitution, args.Skip(1).ToArray());

        var @this = args[0];

        ICorDebugReferenceValue corReferenceValue;
        if ((corReferenceValue = @this.QI<ICorDebugReferenceValue>()) != null)
        {
          var containingType = specification.OwnerType.SubstituteGenericArguments(substitution);
          // A pointer-like 'this', for example a byref to a struct local, is dereferenced to the
          // instance; a value-type instance is then boxed before the call.
          if (CorMetadataUtil.IsPointerLike(@this.Type()))
          {
            @this = corReferenceValue.Dereference();
            if (containingType.IsValueType()) @this = @this.Box(myEvaluationContext.Session.Adapter, myEvaluationContext);
          }

          // For a Nullable owner the 'this' value is resolved to its real object.
          if (containingType.IsNullable()) @this = @this.GetRealObject(myEvaluationContext, true);
        }

        // 'this' is put back in front of the prepared arguments to restore the call order.
        methodArgs = argsExceptThis.Prepend(new[] {@this}).ToArray();
      }

      var specializationArgs = methodInstantiationArgs.Select(type => ConstructTypeForceLoadAssembly(type.SubstituteGenericArguments(substitution))).ToArray();

      return myEvaluationContext.Session.RuntimeInvoke(myEvaluationContext,
        corFunctionRef, typeArgs.Concat(specializationArgs).ToArray(), null, methodArgs);
    }

    /// <summary>
    /// Pairs each argument with parameter i, whose type is substituted first with the method's
    /// instantiation arguments and then with the frame substitution, so argsExceptThis must not be
    /// longer than the parameter list. Enum or Nullable parameters given as references are resolved
    /// to the real object, generic values are converted to the parameter type, and everything else
    /// passes through.
    /// </summary>
    private ICorDebugValue[] PrepareArguments(MethodSpecification specification, IMetadataType[] methodInstantiationArgs, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue[] argsExceptThis)
    {
      var result = new ICorDebugValue[argsExceptThis.Length];
      for (var i = 0; i < argsExceptThis.Length; i++)
      {
        var arg = argsExceptThis[i];
        var argType = specification.Method.Parameters[i].Type
          .SubstituteGenericArguments(specification, methodInstantiationArgs)
          .SubstituteGenericArguments(substitution);

        ICorDebugReferenceValue corReferenceValue;
        if ((corReferenceValue = arg.QI<ICorDebugReferenceValue>()) != null)
        {
          if (argType.IsEnum() || argType.IsNullable())
          {
            result[i] = corReferenceValue.GetRealObject(myEvaluationContext, true);
            continue;
          }
        }

        ICorDebugGenericValue corGenericValue;
        if ((corGenericValue = arg.QI<ICorDebugGenericValue>()) != null)
        {
          // Example: an I4 holding 7 passed to a long parameter becomes a new I8 holding 7; the
          // boxed form that enum conversion can produce is not used here.
          result[i] = ConvertIfNeeded(corGenericValue, argType, out _);
        }
        else
        {
          result[i] = arg;
        }
      }

      return result;
    }

    /// <summary>
    /// Reference values are returned as they are, since only generic (value) values are boxed.
    /// </summary>
    public override ICorDebugValue Box(ICorDebugValue value, IMetadataType reinterpretAsType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      ICorDebugGenericValue corGenericValue;
      if ((corGenericValue = value.QI<ICorDebugGenericValue>()) == null) return value;

      // value type instance is expected to be boxed

      if (reinterpretAsType is null)
      {
        // nothing to reinterpret
        return corGenericValue.Box(myEvaluationContext.Session.Adapter, myEvaluationContext);
      }

      // First, convert the value to the type required in box instruction
      var convertedValue = ConvertIfNeeded(corGenericValue, reinterpretAsType.SubstituteGenericArguments(substitution), out var boxed);

      // When the target is an enum, ConvertIfNeeded has already created an enum object through its
      // constructor, and that object is returned rather than boxed again.
      return boxed ?? convertedValue.Box(myEvaluationContext.Session.Adapter, myEvaluationContext);
    }

    /// <summary>
    /// Returns value unchanged when its element type already matches asType, except for VALUETYPE,
    /// where two values can share the code yet differ in type. For a primitive target a fresh value
    /// of that type is created; for an enum target a default instance is created by invoking its
    /// default constructor and handed out through boxed. The source's raw or enum-underlying value
    /// is then converted with myClrArithmetic and stored in the new value.
    /// </summary>
    private ICorDebugGenericValue ConvertIfNeeded(ICorDebugGenericValue value, IMetadataType asType, out ICorDebugValue boxed)
    {
      boxed = null;
      var expectedElementType = (CorElementType) GetElementType(asType); // the required conversion type
      var valueType = value.Type(); // The current value type
      // Example: value I4 holding 5 and asType long give I8 against I4, so the switch creates an
      // I8 value, reads 5, converts it to 5L and returns the I8 value.
      if (expectedElementType == valueType && expectedElementType != CorElementType.ELEMENT_TYPE_VALUETYPE) return value;

      switch (expectedElementType)
      {
        case CorElementType.ELEMENT_TYPE_END:
        case CorElementType.ELEMENT_TYPE_VOID:
          throw InterpreterErrors.VerificationError($"Unexpected return element type {expectedElementType}");
        case CorElementType.ELEMENT_TYPE_BOOLEAN:
        case CorElementType.ELEMENT_TYPE_CHAR:
        case CorElementType.ELEMENT_TYPE_I1:
        case CorElementType.ELEMENT_TYPE_U1:
        case CorElementType.ELEMENT_TYPE_I2:
        case CorElementType.ELEMENT_TYPE_U2:
        case CorElementType.ELEMENT_TYPE_I4:
        case CorElementType.ELEMENT_TYPE_U4:
        case CorElementType.ELEMENT_TYPE_I8:
        case CorElementType.ELEMENT_TYPE_U8:
        case CorElementType.ELEMENT_TYPE_R4:
        case CorElementType.ELEMENT_TYPE_R8:
        case CorElementType.ELEMENT_TYPE_VALUETYPE:
        case CorElementType.ELEMENT_TYPE_I:
        case CorElementType.ELEMENT_TYPE_U:
        {
          ICorDebugValue expectedValue;

          if (expectedElementType != CorElementType.ELEMENT_TYPE_VALUETYPE)
          {
            HResultsEx.AssertSucceeded(myEval.CreateValue(expectedElementType, null, out var createdValue), "myEval.CreateValue(expectedElementType, null, out var expectedValue)");
            expectedValue = createdValue.QIStrong<ICorDebugGenericValue>();
          }
          else
          {
            // Non-enum structs cannot be converted and pass through unchanged.
            if (!asType.IsEnum()) return value;

            var enumTypeMetadata = (IMetadataClassType) asType;
            var fields = enumTypeMetadata.Type.GetFields();
            if (fields.Length == 0) throw InterpreterErrors.VerificationError($"Enum type {asType} has no fields");

            // The first field's type is taken as the enum's underlying type, and the conversion
            // below targets that element type instead of VALUETYPE.
            var enumType = fields[0].Type;

            expectedElementType = (CorElementType) GetElementType(enumType);

            var corType = CorMetadataUtil.ConstructCorType(asType, myGenericTypeArguments, myGenericMethodArguments,
              myEvaluationContext);
            var corDebugClass = corType.GetClass();
            var types = corType.TypeParameters(true);

            // boxed and expectedValue both hold the new enum instance; evaluation is explicitly
            // allowed for this invoke.
            boxed = expectedValue = myEvaluationContext.Session.RuntimeInvoke(myEvaluationContext.WithAllowedInvokes(),
              CorMethodCall.FunctionOrClass.FromClassWithDefaultCtor(corDebugClass),
              types,
              null,
              new ICorDebugValue[0]);
          }

          ValueType vt;

          if (valueType >= CorElementType.ELEMENT_TYPE_BOOLEAN && valueType <= CorElementType.ELEMENT_TYPE_R8 || valueType == CorElementType.ELEMENT_TYPE_I || valueType == CorElementType.ELEMENT_TYPE_U) // Raw type
          {
            vt = value.GetValue();
          }
          else if (valueType == CorElementType.ELEMENT_TYPE_VALUETYPE)
          {
            var isEnum = value.IsEnum(myEvaluationContext);
            if (!isEnum) return value;
            var underlying = value.GetEnumUnderlyingValue(myEvaluationContext).GetRealObject<ICorDebugGenericValue>(myEvaluationContext, true);
            vt = underlying.GetValue();
          }
          else
          {
            return value;
          }

          var converted = myClrArithmetic.Conv(vt, (ElementType) expectedElementType);

          var typedValue = expectedValue.GetRealObject<ICorDebugGenericValue>(myEvaluationContext, true);

          // The callback handles a target that is a value type: the converted number is written
          // into the enum's underlying primitive rather than into the struct itself.
          typedValue.SetValue(converted, valueTypeValue =>
          {
            var asPrimitive = valueTypeValue.GetEnumUnderlyingValue(myEvaluationContext).GetRealObject<ICorDebugGenericValue>(myEvaluationContext, true);
            asPrimitive.SetValue(converted);
          });

          return typedValue;
        }
        default:
          return value;
      }
    }

    /// <summary>
    /// Pointer returns become synthetic pointer values over a 64-bit address; generic returns are
    /// converted to the declared return type, preferring the enum object if one was created; enum
    /// return types are unwrapped; an enum value returned where an integral type is declared is
    /// replaced by its underlying value.
    /// </summary>
    public override ICorDebugValue NormalizeReturnValue(IMetadataType returnType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue returnValue)
    {
      if (returnType is IMetadataPointerType metadataPointerType)
      {
        // Depreference pointer and create 64-bit pointer value
        var address = (long) this.AsPrimitive(returnValue, ElementType.I8);

        var underlyingTypeMetadata = metadataPointerType.Type;
        // A pointer whose pointee is a managed class, not a value type, cannot be modelled, so it
        // is rejected.
        if (underlyingTypeMetadata is IMetadataClassType && !underlyingTypeMetadata.IsValueType())
        {
          throw InterpreterErrors.VerificationError("Underlying type of a pointer cannot be managed type");
        }

        var underlyingCorType = ConstructTypeForceLoadAssembly(underlyingTypeMetadata.SubstituteGenericArguments(substitution));

        var appDomain = myEval.GetThread().GetAppDomain();

        // The factory allocates an uninitialized pointee instance whenever the synthetic pointer
        // needs a value to read into.
        return new SyntheticCorPointerReferenceValue(appDomain, address, TargetIs64Bit, underlyingCorType, () => NewObjectNoConstructor(underlyingCorType).GetRealObject<ICorDebugGenericValue>(EvaluationContext, true));
      }

      ICorDebugGenericValue corGenericValue;
      if ((corGenericValue = returnValue.QI<ICorDebugGenericValue>()) != null)
      {
        var convertedValue = ConvertIfNeeded(corGenericValue, returnType.SubstituteGenericArguments(substitution), out var boxed);
        return boxed ?? convertedValue;
      }

      if (returnType.IsEnum()) return returnValue.Unwrap();

      var calculatedElementType = returnType.ToElementType();

      var unwrapped = returnValue.Unwrap();

      if (calculatedElementType.IsIntegral()) // Case when we return I8 or UI8 instead of I4. It may produce wrong result
      {
        ICorDebugGenericValue typedReturnValue;
        if ((typedReturnValue = unwrapped.QI<ICorDebugGenericValue>()) != null && typedReturnValue.IsEnum(myEvaluationContext))
          return typedReturnValue.GetEnumUnderlyingValue(myEvaluationContext);
      }

      return returnValue;
    }

    public override int GetLocalsCount()
    {
      // The frame reports an unsigned count, which is cast to int.
      return (int) Frame.GetLocalsCount();
    }

    public override IMetadataType GetValueMetadataType(ICorDebugValue value)
    {
      // Uses the exact runtime type of the value, so a base-typed local holding a derived object
      // yields the derived type.
      var corType = value.GetExactType();
      return CorMetadataUtil.GetMetadataType(corType, myEvaluationContext.Session);
    }

    /// <summary>
    /// Primitive codes return their stored value and enum structs their underlying value; pointers
    /// and byrefs return the address they hold as a long and set isPointerAddress. Other value
    /// kinds, and non-enum structs, are verification errors.
    /// </summary>
    public override object AsPrimitive(ICorDebugValue value, out bool isPointerAddress)
    {
      isPointerAddress = false;
      var corElementType = value.Type();
      switch (corElementType)
      {
        case CorElementType.ELEMENT_TYPE_BOOLEAN:
        case CorElementType.ELEMENT_TYPE_CHAR:
        case CorElementType.ELEMENT_TYPE_I1:
        case CorElementType.ELEMENT_TYPE_U1:
        case CorElementType.ELEMENT_TYPE_I2:
        case CorElementType.ELEMENT_TYPE_U2:
        case CorElementType.ELEMENT_TYPE_I4:
        case CorElementType.ELEMENT_TYPE_U4:
        case CorElementType.ELEMENT_TYPE_I8:
        case CorElementType.ELEMENT_TYPE_U8:
        case CorElementType.ELEMENT_TYPE_R4:
        case CorElementType.ELEMENT_TYPE_R8:
        case CorElementType.ELEMENT_TYPE_I:
        case CorElementType.ELEMENT_TYPE_U:
          var corDebugGenericValue = value.GetRealObject<ICorDebugGenericValue>(myEvaluationContext, true);
          return corDebugGenericValue.GetValue();
        case CorElementType.ELEMENT_TYPE_VALUETYPE:
          var genericValue = value.GetRealObject<ICorDebugGenericValue>(myEvaluationContext, true);
          if (!genericValue.IsEnum(myEvaluationContext)) throw InterpreterErrors.VerificationError($"Cannot get a value of element type {corElementType} as primitive");
          var corDebugUnderlyingValue = genericValue.GetEnumUnderlyingValue(myEvaluationContext);
          var underlyingValue = corDebugUnderlyingValue.GetRealObject<ICorDebugGenericValue>(myEvaluationContext, true);
          return underlyingValue.GetValue();
        case CorElementType.ELEMENT_TYPE_PTR:
          isPointerAddress = true;
          // A PTR value that is not a reference value is reported as not implemented.
          if (value.QI<ICorDebugReferenceValue>() is ICorDebugReferenceValue corReferenceValue)
          {
            HResultsEx.AssertSucceeded(corReferenceValue.GetValue(out var address), "referenceValue.GetValue(&address)");
            return (long) address;
          }

          throw InterpreterErrors.NotImplemented($"Unexpected type of value for element type {corElementType}");

        case CorElementType.ELEMENT_TYPE_BYREF:

          isPointerAddress = true;
          HResultsEx.AssertSucceeded(value.QIStrong<ICorDebugReferenceValue>().GetValue(out var addr), "referenceValue.GetValue(&address)");
          return (long) addr;

        default:
          throw InterpreterErrors.VerificationError($"Cannot get a value of element type {corElementType} as primitive");
      }
    }

    public override ICorDebugValue CreatePrimitiveValue(object value)
    {
      var type = value.GetType();
      var corElementType = (CorElementType) type.ToElementType();

      if (corElementType >= CorElementType.ELEMENT_TYPE_BOOLEAN && corElementType <= CorElementType.ELEMENT_TYPE_R8 ||
          corElementType == CorElementType.ELEMENT_TYPE_I || corElementType == CorElementType.ELEMENT_TYPE_U)
      {
        HResultsEx.AssertSucceeded(myEval.CreateValue(corElementType, null, out var corDebugValue), "myEval.CreateValue(corElementType, null, out corDebugValue)");

        var genericValue = corDebugValue.GetRealObject<ICorDebugGenericValue>(myEvaluationContext, true);
        genericValue.SetValue(value);

        return corDebugValue;
      }

      throw InterpreterErrors.VerificationError($"Cannot create value from object of type {type}");
    }

    public override ICorDebugValue GetArrayElement(ICorDebugValue arrayReference, params int[] indices)
    {
      var arrayValue = arrayReference.GetRealObject<ICorDebugArrayValue>(myEvaluationContext, true);

      return arrayValue.GetElement(indices);
    }

    /// <summary>
    /// When the target slot is a generic value, the new value is resolved to its generic form
    /// first, so a boxed number copies its contents rather than a reference.
    /// </summary>
    public override void SetArrayElement(ICorDebugValue arrayReference, ICorDebugValue newValue, params int[] indices)
    {
      var element = GetArrayElement(arrayReference, indices);

      if (element.Is<ICorDebugGenericValue>())
      {
        newValue = newValue.GetRealObject<ICorDebugGenericValue>(myEvaluationContext, true);
      }

      newValue.CopyTo(element, false);
    }

    /// <summary>
    /// Unboxing is carried out by resolving the value to its real object with GetRealObject.
    /// </summary>
    public override ICorDebugValue Unbox(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue value)
    {
      var typedValue = value.GetRealObject(myEvaluationContext, false);

      var isReference = typedValue.Is<ICorDebugReferenceValue>();

      return typedValue;
    }

    public override void CopyTo(ICorDebugValue source, ICorDebugValue dest)
    {
      var typedValue = source.GetRealObject(myEvaluationContext, false);
      typedValue.CopyTo(dest, false);
    }

    /// <summary>
    /// Only COM object values report interfaces; their cached interface types are deduplicated with
    /// MetadataTypeComparer, and every other value gives an empty set.
    /// </summary>
    public override ISet<IMetadataType> GetComInterfaces(ICorDebugValue value)
    {
      var typedValue = value.GetRealObject(myEvaluationContext, true);

      ICorDebugComObjectValue corDebugComObjectValue;
      if ((corDebugComObjectValue = typedValue.QI<ICorDebugComObjectValue>()) != null)
      {
        var types = corDebugComObjectValue.GetCachedInterfaceTypes();
        var metadataTypes = types.Select(type => CorMetadataUtil.GetMetadataType(type, myEvaluationContext.Session));
        return new HashSet<IMetadataType>(metadataTypes, MetadataTypeComparer.Instance);
      }

      return EmptySet<IMetadataType>.Instance;
    }

    /// <summary>
    /// This method and the two below substitute generic arguments where needed, delegate to the
    /// session's debugging helper and return the debuggee value from its result.
    /// </summary>
    public override ICorDebugValue GetTypeObject(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      return myEvaluationContext.Session.DebuggingHelper.GetTypeObject(myEvaluationContext, metadataType.SubstituteGenericArguments(substitution)).Value;
    }

    public override ICorDebugValue GetMethodInfo(MethodInstantiation method, IMetadataType genericType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      return myEvaluationContext.Session.DebuggingHelper.GetMethodInfo(myEvaluationContext, method, genericType, substitution).Value;
    }

    public override ICorDebugValue GetFieldInfo(FieldSpecification field, IMetadataType genericType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      return myEvaluationContext.Session.DebuggingHelper.GetFieldInfo(myEvaluationContext, field, genericType, substitution).Value;
    }

    public override ICorDebugValue GetMethodAddress(MethodInstantiation methodInstantiation, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var containingType = methodInstantiation.MethodSpecification.OwnerType.SubstituteGenericArguments(substitution);

      // Despite its name, qualifiedTypeName holds the assembly's full name; the type's full name
      // and the method token are passed separately.
      var qualifiedTypeName = containingType.Type.Assembly.AssemblyName.FullName;

      var methodAddress = myEvaluationContext.Session.DebuggingHelper.GetMethodFunctionPointer(myEvaluationContext, qualifiedTypeName, containingType.FullName, (int) methodInstantiation.MethodSpecification.Method.Token.Value);
      return methodAddress.Value;
    }

    public override ICorDebugValue CreateDelegateValue(MethodInstantiation targetMethod,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      IMetadataClassType delegateType,
      ICorDebugValue targetObjectCanBeNull)
    {
      // The target object is wrapped as given and may be null.
      var result = myEvaluationContext.Session.DebuggingHelper.CreateDelegateForMethod(myEvaluationContext, targetMethod, delegateType, substitution, SimpleCorValue.Create(targetObjectCanBeNull));
      return result.Value;
    }

    public override uint SizeOf(IMetadataClassType metadataType, Dictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      metadataType = metadataType.SubstituteGenericArguments(substitution);
      var type = ConstructTypeForceLoadAssembly(metadataType);

      // The size is looked up in the current thread's app domain; a runtime that cannot report it
      // leads to an unsupported-runtime error.
      if (type.TryGetSizeOf(myEval.GetThread().GetAppDomain(), out var size)) return (uint) size;
      throw InterpreterErrors.UnsupportedRuntimeError_SizeOf();
    }

    public override ICorDebugValue GetUserObject(string name)
    {
      var @object = myUserObjects.GetObject(name);
      // A name with no registered object is an invalid state error rather than a null result.
      if (@object is null) throw InterpreterErrors.InvalidStateError($"There is no user object with name '{name}'");
      return @object.Value.Value;
    }


    public override ICorDebugValue DereferenceByRef(ICorDebugValue value)
    {
      return value.TryDereferenceByRef();
    }

    public override bool IsByRef(ICorDebugValue value)
    {
      return value.Type() == CorElementType.ELEMENT_TYPE_BYREF;
    }

    public override bool CanBeTreatedAsAddress(ICorDebugValue originValue)
    {
      var type = originValue.Type();
      switch (type)
      {
        case CorElementType.ELEMENT_TYPE_BOOLEAN:
        case CorElementType.ELEMENT_TYPE_CHAR:
        case CorElementType.ELEMENT_TYPE_I1:
        case CorElementType.ELEMENT_TYPE_U1:
        case CorElementType.ELEMENT_TYPE_I2:
        case CorElementType.ELEMENT_TYPE_U2:
        case CorElementType.ELEMENT_TYPE_I4:
        case CorElementType.ELEMENT_TYPE_U4:
        case CorElementType.ELEMENT_TYPE_I8:
        case CorElementType.ELEMENT_TYPE_U8:
        case CorElementType.ELEMENT_TYPE_I:
        case CorElementType.ELEMENT_TYPE_U:
        case CorElementType.ELEMENT_TYPE_PTR:
          return true;
      }

      return false;
    }

    public override ICorDebugValue NewObjectNoConstructor(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var corType = ConstructTypeForceLoadAssembly(metadataType.SubstituteGenericArguments(substitution));
      return NewObjectNoConstructor(corType);
    }

    /// <summary>
    /// Allocates an instance of the constructed type without running any constructor, used for
    /// pointee and memory-read values.
    /// </summary>
    private ICorDebugValue NewObjectNoConstructor(ICorDebugType corType)
    {
      return CorDebugTypeUtil.NewObjectNoConstructor(corType, myEvaluationContext);
    }
  }
}
