/*
 * Implements the interpreter's value operations against a paused CLR frame through ICorDebug. It
 * reads and writes locals, arguments, fields and array elements, creates primitive, string, array
 * and object values, and calls methods through the session's RuntimeInvoke. The constructor
 * captures the frame's generic instantiation, which the type-construction helpers then reuse. Most
 * operations that take metadata types substitute generic arguments first and then build an
 * ICorDebugType through ConstructTypeForceLoadAssembly. Primitive values are passed through
 * ConvertIfNeeded before calls and after returns, so their element type matches the declared
 * parameter or return type, including enums. Field reads that fail because the owner type is not
 * loaded retry once after ForceLoadType.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Interop.WinApi;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Interop;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.Evaluation.NewGen.VirtualExecution
{
  /// <summary>
  /// Binds the interpreter to CorEvaluationContext and represents every interpreted value as an
  /// ICorDebugValue.
  /// </summary>
  internal class CorInterpreterContext : InterpreterContextBase<CorEvaluationContext, ICorDebugValue>
  {
    private readonly CorEvaluationContext           myEvaluationContext;
    /// <summary>
    /// Performs the numeric conversions in ConvertIfNeeded.
    /// </summary>
    private readonly IClrArithmetic                 myClrArithmetic = new ClrArithmetic();
    /// <summary>
    /// The eval object used to create fresh primitive and null values, and to reach the thread,
    /// process and app domain.
    /// </summary>
    private readonly ICorDebugEval                  myEval;
    /// <summary>
    /// Assembly bytes that ConstructTypeForceLoadAssembly loads into the debuggee when its
    /// type-construction callback runs; when null, that callback throws instead.
    /// </summary>
    [CanBeNull] private readonly byte[]             myGeneratedAssembly;
    private readonly IUserObjects<CorEvaluationContext, ICorDebugType, ICorValue> myUserObjects;
    /// <summary>
    /// The frame's class and method type parameters, kept separately in the same order the frame
    /// reports them; ConstructCorType and ConvertIfNeeded resolve generic parameters against them.
    /// </summary>
    private readonly ICorDebugType[]                myGenericTypeArguments;
    private readonly ICorDebugType[]                myGenericMethodArguments;
    private readonly IMetadataType[]                myMetadataGenericTypeArguments;
    private readonly IMetadataType[]                myMetadataGenericMethodArguments;


    public CorInterpreterContext([NotNull] CorEvaluationContext    evaluationContext,
      [NotNull] IClrArithmetic             clrArithmetic,
      [NotNull] ICorDebugEval              eval,
      [CanBeNull] byte[]                   generatedAssembly,
      [NotNull] MetadataLoader             metadataLoader,
      IUserObjects<CorEvaluationContext, ICorDebugType, ICorValue> userObjects)
        : base(evaluationContext, clrArithmetic, metadataLoader)
    {
      myEvaluationContext = evaluationContext;
      myEval = eval;
      myGeneratedAssembly = generatedAssembly;
      myUserObjects = userObjects;

      var frame = myEvaluationContext.Frame as ICorDebugILFrame;
      var function = frame.GetFunction();
      // The enumeration with skip 0 yields all of the frame's type parameters: the owning class's
      // parameters first, then the method's own.
      var typeParams = frame.GetTypeParamEnumWithSkip(0);

      var methodSpec = CorMetadataUtil.GetMethodInfo(function, myEvaluationContext.Session);
      if (methodSpec == null)
        throw InterpreterErrors.VerificationError("Failed to locate metadata of current frame method");
      // Splits the frame's type parameters by the owner's generic parameter count; for
      // Foo<T>.Bar<U,V> the list [T,U,V] with count 1 gives type arguments [T] and method
      // arguments [U,V].
      var typeArgsCount = methodSpec.OwnerType.Type.GenericParameters.Length;
      myGenericTypeArguments = typeParams.Take(typeArgsCount).ToArray();
      myGenericMethodArguments = typeParams.Skip(typeArgsCount).ToArray();
      // Metadata forms of the same arguments, computed once here and returned by
      // GetFrameGenericTypeArguments and GetFrameGenericMethodArguments.
      myMetadataGenericTypeArguments =
        myGenericTypeArguments.Select(type => CorMetadataUtil.GetMetadataType(type, myEvaluationContext.Session))
          .ToArray();
      myMetadataGenericMethodArguments =
        myGenericMethodArguments.Select(type => CorMetadataUtil.GetMetadataType(type, myEvaluationContext.Session)).
          ToArray();
    }

    private ICorDebugILFrame Frame => (ICorDebugILFrame) myEvaluationContext.Frame;

    /// <summary>
    /// Reads the value's location in debuggee memory and wraps it in a newly created I8 value, so
    /// the address is held in 64 bits whatever the target bitness.
    /// </summary>
    unsafe private ICorDebugValue AddressOfValue(ICorDebugValue value)
    {
      ulong address;
      value.GetAddress(&address).AssertSucceeded("localVariable.GetAddress()");
      ICorDebugValue addressValue;
      myEval
        .CreateValue(CorElementType.ELEMENT_TYPE_I8, null, out addressValue)
        .AssertSucceeded("myEval.CreateValue(CorElementType.ELEMENT_TYPE_I8, null, out ppValue)");
      ((ICorDebugGenericValue) addressValue)
        .SetValue(&address)
        .AssertSucceeded("((ICorDebugGenericValue) addressValue).SetValue(&address)");

      return addressValue;
    }

    /// <summary>
    /// Builds the debugger type against the frame's generic arguments. The callback given to
    /// ConstructCorType loads myGeneratedAssembly through the debugging helper, and throws an
    /// internal error when no assembly bytes were supplied.
    /// </summary>
    private ICorDebugType ConstructTypeForceLoadAssembly(IMetadataType metadataType)
    {
      var corType = CorMetadataUtil.ConstructCorType(metadataType, myGenericTypeArguments, myGenericMethodArguments,
        myEvaluationContext, type =>
        {
          if (myGeneratedAssembly == null)
            throw InterpreterErrors.InternalError($"Failed to load type '{type}'");

          var corAdapter = myEvaluationContext.Session.Adapter;
          var htHelper = corAdapter.Session.GetDebuggingHelper(myEvaluationContext, corAdapter);
          var loadResult = htHelper.LoadAssembly(myEvaluationContext, myGeneratedAssembly);
        }
      );
      return corType;
    }

    /// <summary>
    /// Requests the type object for the class from the debugging helper and discards it.
    /// GetFieldValue and GetStaticFieldValue call this before retrying a read that failed with
    /// class-not-loaded, E_FAIL or static-var-not-available.
    /// </summary>
    private void ForceLoadType(IMetadataClassType classType)
    {
      var htHelper = myEvaluationContext.Session.GetDebuggingHelper(myEvaluationContext,
        myEvaluationContext.Session.Adapter);
      var typeObject = htHelper.GetTypeObject(myEvaluationContext, classType);
    }

    public override IMetadataType[] GetFrameGenericTypeArguments() => myMetadataGenericTypeArguments;

    public override IMetadataType[] GetFrameGenericMethodArguments() => myMetadataGenericMethodArguments;


    [NotNull]
    public override ICorDebugValue GetLocal(int index)
    {
      // CORDBG_E_IL_VAR_NOT_AVAILABLE becomes a local-access error naming the index; any other
      // failing HRESULT goes to AssertSucceeded.
      var result = Frame.GetLocalVariable((uint) index, out var localVariable);
      if (result == (int) HResults.CORDBG_E_IL_VAR_NOT_AVAILABLE)
        throw InterpreterErrors.LocalVariableAccessError(index);

      result.AssertSucceeded("myFrame.GetLocalVariable()");

      return localVariable;
    }

    /// <summary>
    /// Writes in place: it fetches the live local value and copies the new value's contents into
    /// it, unboxing when needed.
    /// </summary>
    public override void SetLocal(int index, ICorDebugValue value)
    {
      var local = GetLocal(index);
      value.CopyTo(local, canBeUnbox: true);
    }

    /// <summary>
    /// The result is an I8 holding the local's address, not a reference to the local.
    /// </summary>
    public override ICorDebugValue GetLocalAddress(int index)
    {
      var local = GetLocal(index);
      return AddressOfValue(local);
    }

    public override ICorDebugValue GetValueAddress(ICorDebugValue value) => AddressOfValue(value);

    public override ICorDebugValue GetArgument(int index)
    {
      // Uses the same error mapping as GetLocal: unavailable arguments become an argument-access
      // error, and other failures are asserted.
      var errorCode = Frame.GetArgument((uint) index, out var argument);
      if (errorCode == (int) HResults.CORDBG_E_IL_VAR_NOT_AVAILABLE)
        throw InterpreterErrors.ArgumentAccessError(index);

      errorCode.AssertSucceeded("myFrame.GetArgument((uint) index, out argument)");

      return argument;
    }

    public override void SetArgument(int index, ICorDebugValue value)
    {
      var arg = GetArgument(index);
      value.CopyTo(arg, canBeUnbox: true);
    }

    /// <summary>
    /// An OBJECT element value with no class gives an untyped null object reference.
    /// </summary>
    public override ICorDebugValue CreateNullReference()
    {
      myEval.CreateValue(CorElementType.ELEMENT_TYPE_OBJECT, class_: null, value: out var value)
        .AssertSucceeded(
          "myEval.CreateValue(CorElementType.ELEMENT_TYPE_OBJECT, null, out value)");
      return value;
    }

    public override ICorDebugValue CreateStringValue(string value) =>
      myEvaluationContext.Session.NewString(myEvaluationContext, value);

    public override unsafe string AsString(ICorDebugValue value)
    {
      // Dereferences the value without unboxing before reading it as a string, so a reference to a
      // string works as well as the string object itself.
      var stringValue =
        CorValueUtil.GetRealObject<ICorDebugStringValue>(value, myEvaluationContext, canUnbox: false);
      return LpwstrHelper.GetString(stringValue.GetString, "LpwstrHelper.GetString failed");
    }

    /// <summary>
    /// References test for null and generic values test for all-zero contents; any other value kind
    /// is an invalid state.
    /// </summary>
    public override bool IsZeroOrNull(ICorDebugValue value)
    {
      if (value is ICorDebugReferenceValue referenceValue)
        return referenceValue.IsNull();

      if (value is ICorDebugGenericValue genericValue)
        return genericValue.IsZeros();

      throw InterpreterErrors.InvalidStateError($"Unexpected type if value {value.GetExactType()}");
    }

    /// <summary>
    /// A reference is set to address 0, which makes it null, and a generic value has its bytes
    /// zeroed. Other value kinds are left untouched.
    /// </summary>
    public override void FillZeros(ICorDebugValue value)
    {
      if (value is ICorDebugReferenceValue referenceValue)
      {
        referenceValue.SetValue(0).AssertSucceeded("referenceValue.SetValue(0)");
        return;
      }

      if (value is ICorDebugGenericValue genericValue)
        genericValue.FillZeros();
    }

    public override bool IsNull(ICorDebugValue value)
    {
      if (value is ICorDebugReferenceValue referenceValue)
        return referenceValue.IsNull();

      throw InterpreterErrors.VerificationError("Value is not a reference");
    }

    /// <summary>
    /// Substitutes and constructs the type, then asks ICorDebugEval2 for a default value of it,
    /// which is null for reference types.
    /// </summary>
    public override ICorDebugValue CreateNullReference(IMetadataType type,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var substitutedType = ConstructTypeForceLoadAssembly(type.SubstituteGenericArguments(substitution));
      var iCorDebugEval2 = Com.QueryInteface<ICorDebugEval2>(myEval);
      iCorDebugEval2.CreateValueForType(substitutedType, out var value)
        .AssertSucceeded("Could not create a NULL value for Type.");
      return value;
    }

    /// <summary>
    /// Creates a fresh value of the given primitive element type and overwrites its contents from
    /// the process memory at the address.
    /// </summary>
    public override ICorDebugValue CopyValueFromMemory(long address, ElementType elementType)
    {
      var process = myEval.GetThread().GetProcess();
      myEval.CreateValue((CorElementType) elementType, class_: null, out var value)
        .AssertSucceeded("myEval.CreateValue((CorElementType) elementType, null, out var value)");

      var valueReal =
        CorValueUtil.GetRealObject<ICorDebugGenericValue>(value, myEvaluationContext, canUnbox: true);

      var errorCode = valueReal.ReadFromMemory(process, address);
      // A failing read becomes a memory-read error carrying the address, so the assert below only
      // ever sees success codes.
      if (errorCode.FAILED())
        throw InterpreterErrors.MemoryReadError(address);

      errorCode.AssertSucceeded("process.ReadMemory()");

      return value;
    }

    /// <summary>
    /// For a metadata type, it allocates an instance without running a constructor and fills it by
    /// reading raw bytes from memory at the address.
    /// </summary>
    public override ICorDebugValue CopyValueFromMemory(long address, IMetadataType metadataType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var type = ConstructTypeForceLoadAssembly(metadataType.SubstituteGenericArguments(substitution));
      var value = NewObjectNoConstructor(type);
      var valueReal =
        CorValueUtil.GetRealObject<ICorDebugGenericValue>(value, myEvaluationContext, canUnbox: true);
      var errorCode = valueReal.ReadFromMemory(myEval.GetThread().GetProcess(), address);
      if (errorCode.FAILED())
        throw InterpreterErrors.MemoryReadError(address);

      errorCode.AssertSucceeded("process.ReadMemory()");
      return value;
    }

    public override bool IsReferenceValue(ICorDebugValue value)
    {
      return value is ICorDebugReferenceValue;
    }

    /// <summary>
    /// Returns the address that the reference points to, not the location where the reference
    /// itself is stored.
    /// </summary>
    public override unsafe ulong GetReferenceAddress(ICorDebugValue referenceValue)
    {
      if (referenceValue is ICorDebugReferenceValue corReferenceValue)
      {
        ulong address;
        corReferenceValue.GetValue(&address)
          .AssertSucceeded("corReferenceValue.GetValue(&address)");
        return address;
      }

      throw InterpreterErrors.InternalError("The value is not a reference");
    }

    /// <summary>
    /// Always throws: a managed object cannot be materialized from a raw address here.
    /// </summary>
    public override ICorDebugValue GetReferenceFromAddress(long address)
    {
      throw InterpreterErrors.InvalidStateError("Accessing to a managed object by address is not supported");
    }

    /// <summary>
    /// The constructor is invoked through the same path as an ordinary call, with no method generic
    /// arguments, and RuntimeInvoke's result is returned as the new object.
    /// </summary>
    public override ICorDebugValue NewObject(MethodSpecification ctor,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue[] args)
    {
      var newValue = DoCallMethod(ctor, substitution, EmptyArray<IMetadataType>.Instance, args);
      return newValue;
    }

    public override ICorDebugValue GetFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue objRef)
    {
      // Resolves references and boxes down to the object itself before reading the field; a value
      // that is not an object is a verification error.
      var objReal = CorValueUtil.GetRealObject(objRef, myEvaluationContext, canUnbox: true);
      if (objReal is ICorDebugObjectValue objectValue)
      {
        // The field's owner, with generic arguments substituted, determines the class passed to
        // GetFieldValue. This matters for fields declared on a base or generic type.
        var ownerSubstituted = fieldSpecification.OwnerType.SubstituteGenericArguments(substitution);
        var corType = ConstructTypeForceLoadAssembly(ownerSubstituted);
        var corDebugClass = CorMetadataUtil.GetCorTypeClass(corType, myEvaluationContext);
        int errorCode;
        ICorDebugValue fieldValue;
        errorCode = objectValue.GetFieldValue(corDebugClass, fieldSpecification.Field.Token.Value,
          out fieldValue);
        if (errorCode.IsOneOfHResults(HResults.CORDBG_E_CLASS_NOT_LOADED,
          HResults.E_FAIL, HResults.CORDBG_E_STATIC_VAR_NOT_AVAILABLE))
        {
          // After the owner type is loaded, objRef is resolved again so that the retry works on a
          // freshly obtained object value.
          ForceLoadType(ownerSubstituted);
          objectValue = CorValueUtil.GetRealObject<ICorDebugObjectValue>(objRef, myEvaluationContext, canUnbox: true);
          errorCode = objectValue.GetFieldValue(corDebugClass, fieldSpecification.Field.Token.Value,
            out fieldValue);
        }
        
        // A failure that remains after the single retry is reported as an invalid-state error,
        // with the message given here.
        errorCode.ThrowIfFailed("Failed to read field", InterpreterErrors.InvalidStateError);
        errorCode.AssertSucceeded(
          "objectValue.GetFieldValue(corDebugClass, fieldSpecification.Field.Token.Value, out var fieldValue)");

        return fieldValue;
      }

      throw InterpreterErrors.VerificationError("objRef is not object value");
    }

    public override void SetFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue objRef,
      ICorDebugValue valueToSet)
    {
      // Fetches the live field value and copies the new contents into it; the field is written
      // through this value, not replaced.
      var field = GetFieldValue(fieldSpecification, substitution, objRef);
      valueToSet.CopyTo(field, canBeUnbox: true);
    }

    public override ICorDebugValue GetStaticFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var ownerSubstituted = fieldSpecification.OwnerType.SubstituteGenericArguments(substitution);
      var corType = ConstructTypeForceLoadAssembly(ownerSubstituted);

      int errorCode;
      ICorDebugValue staticFieldValue;
      // Frame is passed because ICorDebugType needs a frame to resolve thread-static and
      // context-static fields.
      errorCode = corType.GetStaticFieldValue(fieldSpecification.Field.Token.Value, Frame, out staticFieldValue);
      if (errorCode.IsOneOfHResults(HResults.CORDBG_E_CLASS_NOT_LOADED,
        HResults.E_FAIL, HResults.CORDBG_E_STATIC_VAR_NOT_AVAILABLE))
      {
        // Same single retry as in GetFieldValue, reusing the corType already constructed.
        ForceLoadType(ownerSubstituted);
        errorCode = corType.GetStaticFieldValue(fieldSpecification.Field.Token.Value, Frame, out staticFieldValue);
      }

      errorCode.ThrowIfFailed("Failed to read static field", InterpreterErrors.InvalidStateError);
      errorCode.AssertSucceeded(
        "corDebugClass.GetStaticFieldValue(fieldSpecification.Field.Token.Value, myFrame, out staticFieldValue)");

      return staticFieldValue;
    }

    /// <summary>
    /// Writes by copying into the value returned by GetStaticFieldValue, so the same load-and-retry
    /// rules apply.
    /// </summary>
    public override void SetStaticFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      ICorDebugValue valueToSet)
    {
      var field = GetStaticFieldValue(fieldSpecification, substitution);
      valueToSet.CopyTo(field, canBeUnbox: true);
    }

    public override ICorDebugValue NewSzArray(IMetadataType elementType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, int size)
    {
      elementType = elementType.SubstituteGenericArguments(substitution);
      // The element kind picks one of three creation paths. An int[] of size 3 maps to I4 and uses
      // NewArray; string and class elements use a constructed type; anything else goes through a
      // runtime call.
      var elementTypeBase = GetElementType(elementType);
      switch (elementTypeBase)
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
          return myEvaluationContext.Session.NewArray(myEvaluationContext, elementTypeBase, class_: null, dims: size);
        case CorElementType.ELEMENT_TYPE_STRING:
        case CorElementType.ELEMENT_TYPE_OBJECT:
        case CorElementType.ELEMENT_TYPE_CLASS:
        case CorElementType.ELEMENT_TYPE_ARRAY:
        case CorElementType.ELEMENT_TYPE_SZARRAY:
          var elementType2 = ConstructTypeForceLoadAssembly(elementType);
          return myEvaluationContext.Session.NewParametrizedArray(myEvaluationContext, elementType2, size);
        // Covers value types, generic instantiations and the remaining kinds, which get an array
        // by invoking the method from GetArrayCreateInstanceMethod with the element's type object
        // and the size.
        default: // case of others:
          var methodInfo = GetArrayCreateInstanceMethod();
          var elementTypeValue =
            EvaluationContext.Session.GetDebuggingHelper(EvaluationContext, EvaluationContext.Session.Adapter)
              .GetTypeObject(EvaluationContext, elementType)
              .Value;
          var sizeValue = CreatePrimitiveValue(size);
          return DoCallMethod(new MethodSpecification(methodInfo), substitution, EmptyArray<IMetadataType>.Instance,
            new[] {elementTypeValue, sizeValue});
      }
    }

    /// <summary>
    /// GetCount gives the total number of elements across all dimensions.
    /// </summary>
    public override unsafe uint GetArrayLength(ICorDebugValue arrayValue)
    {
      var corDebugArrayValue =
        CorValueUtil.GetRealObject<ICorDebugArrayValue>(arrayValue, myEvaluationContext, canUnbox: true);
      uint size;
      corDebugArrayValue.GetCount(&size)
        .AssertSucceeded("corDebugArrayValue.GetCount(&size)");
      return size;
    }

    /// <summary>
    /// Unlike NewObject, this passes the instantiation's method generic arguments on to
    /// DoCallMethod.
    /// </summary>
    public override ICorDebugValue CallMethod(MethodInstantiation methodInstantiation,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue[] args)
    {
      return DoCallMethod(methodInstantiation.MethodSpecification, substitution,
        methodInstantiation.GenericArguments, args);
    }

    /// <summary>
    /// Resolves the method by token in the owner type's module, converts primitive arguments to
    /// their declared parameter types, and invokes the method with the owner's type arguments
    /// followed by the method's.
    /// </summary>
    private ICorDebugValue DoCallMethod(MethodSpecification specification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      IMetadataType[] methodInstantiationArgs,
      ICorDebugValue[] args)
    {
      var ownerSubstituted = specification.OwnerType.SubstituteGenericArguments(substitution);
      // Lazily builds the owner's generic arguments; the sequence is materialized only by the
      // Concat at the RuntimeInvoke call.
      var methodArgsTypes =
        ownerSubstituted.Arguments.Select(ConstructTypeForceLoadAssembly);

      var corType = ConstructTypeForceLoadAssembly(ownerSubstituted);
      var module = CorMetadataUtil.GetCorTypeModule(corType, myEvaluationContext);
      var function = module.GetFunctionFromToken(specification.Method.Token.Value);

      var function2 = CorMethodCall.FunctionOrClass.FromFunction(function);
      var functionArgs = args.Select((value, i) =>
        {
          // With an implicit this, arguments[0] is the receiver, so argument i maps to parameter
          // i-1. For an instance method (int x) with arguments [obj, short 5], i=1 maps to
          // parameter 0, and the short is converted to I4.
          var paramsIndexWoThis = specification.Method.Signature.HasThis ? i - 1 : i;
          // Only generic values that correspond to a declared parameter are converted; the
          // receiver and reference values pass through unchanged.
          if (value is ICorDebugGenericValue genericValue && paramsIndexWoThis >= 0)
          {
            // The parameter type is resolved first against the method's own generic arguments and
            // then against the outer substitution, before it is compared with the value's element
            // type.
            return ConvertIfNeeded(genericValue,
              specification
                .Method
                .Parameters[paramsIndexWoThis]
                .Type
                .SubstituteGenericArguments(specification, methodInstantiationArgs)
                .SubstituteGenericArguments(substitution), out _);
          }

          return value;
        }
      ).ToArray();

      var methodGenericArgs =
        methodInstantiationArgs
          .Select(type => ConstructTypeForceLoadAssembly(type.SubstituteGenericArguments(substitution)))
          .ToArray();

      // The type list puts the owner's arguments before the method's, the same order in which the
      // constructor split the frame's parameters.
      return myEvaluationContext.Session.RuntimeInvoke(
        myEvaluationContext,
        function2,
        methodArgsTypes.Concat(methodGenericArgs).ToArray(),
        target: null,
        functionArgs);
    }

    /// <summary>
    /// Only generic values are boxed; references and other values are returned as they are. Without
    /// reinterpretAsType the value is boxed with its own type.
    /// </summary>
    public override ICorDebugValue Box(ICorDebugValue value, IMetadataType reinterpretAsType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      if (value is ICorDebugGenericValue genericValue)
      {
        if (reinterpretAsType == null)
          return CorValueUtil.Box(genericValue, myEvaluationContext.Session.Adapter, myEvaluationContext);

        var convertedToStack = ConvertIfNeeded(genericValue,
          reinterpretAsType.SubstituteGenericArguments(substitution), out var boxed);
        // When the conversion produced an enum instance through a constructor call, that instance
        // is returned instead of boxing the converted value.
        return boxed ??
               CorValueUtil.Box(convertedToStack, myEvaluationContext.Session.Adapter, myEvaluationContext);
      }

      return value;
    }

    /// <summary>
    /// Returns a generic value whose element type matches asType, converting the number when the
    /// types differ. Enum targets also yield, through boxed, the enum instance that holds the
    /// converted value.
    /// </summary>
    private ICorDebugGenericValue ConvertIfNeeded(ICorDebugGenericValue value, IMetadataType asType,
      out ICorDebugValue boxed)
    {
      boxed = null;
      var expectedElementType = GetElementType(asType);
      var actualElementType = value.Type();

      // Equal element kinds need no conversion, except for VALUETYPE, where the target may be an
      // enum that needs its underlying value set.
      if (expectedElementType == actualElementType && expectedElementType != CorElementType.ELEMENT_TYPE_VALUETYPE)
        return value;

      // Only the primitive kinds, native ints and value types are converted. END and VOID are
      // rejected, and every other expected kind falls through and returns the value unchanged.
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
            if (expectedElementType == CorElementType.ELEMENT_TYPE_VALUETYPE)
            {
              // A non-enum struct target is returned unchanged. For an enum, the element type of
              // its first field is taken as the underlying type.
              if (!asType.IsEnum())
                return value;
              
              var classType = ((IMetadataClassType)asType);
              var fields = classType.Type.GetFields();
              if (fields.Length == 0)
                throw InterpreterErrors.VerificationError($"Enum type {asType} has no fields");

              var underlyingType = fields[0].Type;
              expectedElementType = GetElementType(underlyingType);
              
              var expectedCorType = CorMetadataUtil.ConstructCorType(asType, myGenericTypeArguments,
                myGenericMethodArguments, myEvaluationContext);
              var expectedCorTypeClass = expectedCorType.GetClass();
              var expectedCorTypeTypeParameters = expectedCorType.TypeParameters();
              
              // Creates the target enum instance by invoking its default constructor with invokes
              // allowed. The instance is exposed through boxed and also receives the converted
              // value below.
              boxed = expectedValue = myEvaluationContext.Session.RuntimeInvoke(myEvaluationContext.WithAllowedInvokes(),
                CorMethodCall.FunctionOrClass.FromClassWithDefaultCtor(expectedCorTypeClass),
                expectedCorTypeTypeParameters,null, new ICorDebugValue[]{});
            }
            else
            {
              myEval.CreateValue(expectedElementType, class_: null, out var genericValue)
                .AssertSucceeded("myEval.CreateValue(expectedElementType, null, out var expectedValue)");
              expectedValue = (ICorDebugGenericValue) genericValue;
            }
            
            object actualValue;
            if (actualElementType >= CorElementType.ELEMENT_TYPE_BOOLEAN &&
                actualElementType <= CorElementType.ELEMENT_TYPE_R8 ||
                actualElementType == CorElementType.ELEMENT_TYPE_I ||
                actualElementType == CorElementType.ELEMENT_TYPE_U)
            {
              actualValue = value.GetValue();
            }
            else
            {
              // Only enums are accepted as non-primitive sources; their underlying value is read.
              // Any other source kind is returned unconverted.
              if (actualElementType != CorElementType.ELEMENT_TYPE_VALUETYPE || !value.IsEnum(myEvaluationContext))
                return value;

              var enumUnderlyingValue =
                CorValueUtil.GetRealObject<ICorDebugGenericValue>(
                  CorValueUtil.GetEnumUnderlyingValue(value, myEvaluationContext), myEvaluationContext,
                  canUnbox: true);
              actualValue = enumUnderlyingValue.GetValue();
            }
            
            // For example, an I2 source of 7 with an expected I4 is converted by ClrArithmetic and
            // stored in a newly created I4 value.
            var converted = myClrArithmetic.Conv(actualValue, (ElementType) expectedElementType);
            
            var realObjectValue2 =
              CorValueUtil.GetRealObject<ICorDebugGenericValue>(expectedValue, myEvaluationContext, canUnbox: true);
            
            // The callback handles a target that is a value type rather than a plain primitive. It
            // sets the converted number into that value's enum underlying field.
            realObjectValue2.SetValue(converted, valueTypeValue
              => CorValueUtil.GetRealObject<ICorDebugGenericValue>(
                  CorValueUtil.GetEnumUnderlyingValue(valueTypeValue, myEvaluationContext), myEvaluationContext,
                  canUnbox: true)
                .SetValue(converted));
            
            return realObjectValue2;
          }
      }

      return value;
    }
    
    /// <summary>
    /// Adapts a value returned from a call to its declared return type. Pointers become synthetic
    /// pointer values, and primitives are converted as they are for arguments.
    /// </summary>
    public override ICorDebugValue NormalizeReturnValue(IMetadataType returnType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue returnValue)
    {
      if (returnType is IMetadataPointerType pointerType)
      {
        // The raw return is read as an I8 address. A pointer to a managed reference type is
        // rejected.
        var address = (long) InterpreterContextEx.AsPrimitive(this, returnValue, ElementType.I8);
        var underlyingType = pointerType.Type;
        if (underlyingType is IMetadataClassType && !underlyingType.IsValueType())
          throw InterpreterErrors.VerificationError("Underlying type of a pointer cannot be managed type");
        
        var underlyingCorType = ConstructTypeForceLoadAssembly(underlyingType.SubstituteGenericArguments(substitution));

        var appDomain = myEval.GetThread().GetAppDomain();
        // The factory allocates a fresh pointee-typed instance without a constructor, resolved to
        // a generic value, each time it is called.
        return new SyntheticCorPointerValue(appDomain, address, TargetIs64Bit, underlyingCorType,
          () => CorValueUtil.GetRealObject<ICorDebugGenericValue>(NewObjectNoConstructor(underlyingCorType),
            EvaluationContext, canUnbox: true));
      }
      
      if (returnValue is ICorDebugGenericValue genericValue)
      {
        var converted =
          ConvertIfNeeded(genericValue, returnType.SubstituteGenericArguments(substitution), out var boxed);
        // An enum instance created during conversion takes precedence over the converted
        // primitive.
        return (ICorDebugValue) boxed ?? converted;
      }

      return returnValue;
    }

    public override int GetLocalsCount()
    {
      return (int) Frame.GetLocalsCount();
    }

    /// <summary>
    /// Uses the value's exact runtime type, which may be more derived than the static type.
    /// </summary>
    public override IMetadataType GetValueMetadataType(ICorDebugValue value)
    {
      var type = value.GetExactType();
      return CorMetadataUtil.GetMetadataType(type, myEvaluationContext.Session);
    }

    /// <summary>
    /// Returns a boxed CLR number for primitive kinds, the underlying number for enums, and a long
    /// address for pointers and byrefs; isPointerAddress is true only for the last two kinds.
    /// </summary>
    unsafe public override object AsPrimitive(ICorDebugValue value, out bool isPointerAddress)
    {
      isPointerAddress = false;
      var elementType = value.Type();
      ulong address;
      switch (elementType)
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
          var numericValue = CorValueUtil.GetRealObject<ICorDebugGenericValue>(value, myEvaluationContext, canUnbox: true);
          return numericValue.GetValue();
        // VALUETYPE is accepted only for enums, which are read through their underlying value;
        // other structs are a verification error.
        case CorElementType.ELEMENT_TYPE_VALUETYPE:
          var enumValue = CorValueUtil.GetRealObject<ICorDebugGenericValue>(value, myEvaluationContext, canUnbox: true);
          if (!enumValue.IsEnum(myEvaluationContext))
            throw InterpreterErrors.VerificationError(
              $"Cannot get a value of element type {elementType} as primitive");
          var underlyingValue1 = enumValue.GetEnumUnderlyingValue(myEvaluationContext);
          var underlyingValue2 =
            CorValueUtil.GetRealObject<ICorDebugGenericValue>(underlyingValue1, myEvaluationContext, canUnbox: true);
          return underlyingValue2.GetValue();
        case CorElementType.ELEMENT_TYPE_PTR:
          // The flag is set before the value kind is checked, so it stays true even when the throw
          // below is taken.
          isPointerAddress = true;
          if (value is ICorDebugReferenceValue refValue)
          {
            refValue.GetValue(&address).AssertSucceeded("referenceValue.GetValue(&address)");
            return (long) address;
          }
          throw InterpreterErrors.NotImplemented($"Unexpected type of value for element type {elementType}");
        // A byref yields the address of its referent, read as a reference value.
        case CorElementType.ELEMENT_TYPE_BYREF:
          isPointerAddress = true;
          ((ICorDebugReferenceValue) value).GetValue(&address).AssertSucceeded("value.GetValue(&address)");
          return (long) address;
        default:
          throw InterpreterErrors.VerificationError(
            $"Cannot get a value of element type {elementType} as primitive");
      }
    }

    /// <summary>
    /// Maps the CLR type of the object to an element type and accepts the same primitive range as
    /// ConvertIfNeeded. An int 5 becomes an I4 value holding 5, while a string is rejected.
    /// </summary>
    public override ICorDebugValue CreatePrimitiveValue(object value)
    {
      var type = value.GetType();
      var corElementType = type.ToElementType();
      if (corElementType >= CorElementType.ELEMENT_TYPE_BOOLEAN &&
          corElementType <= CorElementType.ELEMENT_TYPE_R8 ||
          corElementType == CorElementType.ELEMENT_TYPE_I ||
          corElementType == CorElementType.ELEMENT_TYPE_U)
      {
        myEval.CreateValue(corElementType, class_: null, out var value2)
          .AssertSucceeded("myEval.CreateValue(corElementType, null, out corDebugValue)");

        var corDebugValue = CorValueUtil.GetRealObject<ICorDebugGenericValue>(value2, myEvaluationContext, canUnbox: true);
        corDebugValue.SetValue(value);
        return value2;
      }

      throw InterpreterErrors.VerificationError($"Cannot create value from object of type {type}");
    }

    /// <summary>
    /// Indices are passed straight to GetElement after the array reference is resolved to the array
    /// object.
    /// </summary>
    public override ICorDebugValue GetArrayElement(ICorDebugValue arrayReference, params int[] indices)
    {
      var corDebugArrayValue =
        CorValueUtil.GetRealObject<ICorDebugArrayValue>(arrayReference, myEvaluationContext, canUnbox: true);
      return corDebugArrayValue.GetElement(indices);
    }

    public override void SetArrayElement(ICorDebugValue arrayReference, ICorDebugValue newValue, params int[] indices)
    {
      var element = GetArrayElement(arrayReference, indices);
      // When the slot holds a primitive or struct, the new value is unboxed first, so raw contents
      // are copied rather than a reference.
      if (element is ICorDebugGenericValue)
        newValue = CorValueUtil.GetRealObject<ICorDebugGenericValue>(newValue, myEvaluationContext, canUnbox: true);
      
      newValue.CopyTo(element);
    }

    public override ICorDebugValue Unbox(IMetadataType metadataType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, ICorDebugValue value)
    {
      // Resolves references to the underlying object with unboxing disabled.
      var unboxed = CorValueUtil.GetRealObject(value, myEvaluationContext, canUnbox: false);
      return unboxed;
    }

    public override void CopyTo(ICorDebugValue source, ICorDebugValue dest)
    {
      // Only the source is resolved to its real object; the destination must already be the value
      // that receives the copy.
      var sourceReal = CorValueUtil.GetRealObject(source, myEvaluationContext, canUnbox: false);
      sourceReal.CopyTo(dest);
    }
    
    public override ISet<IMetadataType> GetComInterfaces(ICorDebugValue value)
    {
      var valueReal = CorValueUtil.GetRealObject(value, myEvaluationContext, true);
      // Only COM object values report interfaces, taken from their cached interface types;
      // everything else gives an empty set.
      if (valueReal is ICorDebugComObjectValue comObject)
      {
        var cachedInterfaceTypes = comObject.GetCachedInterfaceTypes();
        var types = cachedInterfaceTypes.Select(type => CorMetadataUtil.GetMetadataType(type, myEvaluationContext.Session));
        return new HashSet<IMetadataType>(types, MetadataTypeComparer.Instance);
      }

      return EmptySet<IMetadataType>.Instance;
    }
    
    /// <summary>
    /// Substitutes generic arguments and asks the debugging helper for the runtime type object.
    /// </summary>
    public override ICorDebugValue GetTypeObject(IMetadataType metadataType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var htHelper = myEvaluationContext.Session.GetDebuggingHelper(myEvaluationContext,
        myEvaluationContext.Session.Adapter);
      var result = htHelper.GetTypeObject(myEvaluationContext, metadataType.SubstituteGenericArguments(substitution));
      return result.Value;
    }

    public override ICorDebugValue GetMethodAddress(MethodInstantiation methodInstantiation,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var owner = methodInstantiation.MethodSpecification.OwnerType.SubstituteGenericArguments(substitution);
      var htHelper = myEvaluationContext.Session.GetDebuggingHelper(myEvaluationContext,
        myEvaluationContext.Session.Adapter);
      // The helper locates the method by the owner's assembly full name, type full name and method
      // token, and returns a function pointer value.
      var methodFunctionPointer = htHelper.GetMethodFunctionPointer(myEvaluationContext,
        owner.Type.Assembly.AssemblyName.FullName, owner.FullName,
        (int) methodInstantiation.MethodSpecification.Method.Token.Value);
      return methodFunctionPointer.Value;
    }

    public override ICorDebugValue CreateDelegateValue(MethodInstantiation targetMethod,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, IMetadataClassType delegateType,
      [CanBeNull] ICorDebugValue targetObjectCanBeNull)
    {
      var htHelper = myEvaluationContext.Session.GetDebuggingHelper(myEvaluationContext,
        myEvaluationContext.Session.Adapter);
      // A null target is wrapped like any other value, so static methods can be bound without an
      // instance.
      var delegateValue =
        htHelper.CreateDelegateForMethod(myEvaluationContext, targetMethod, delegateType, substitution,
          SimpleCorValue.Create(targetObjectCanBeNull));
      return delegateValue.Value;
    }

    public override uint SizeOf(IMetadataClassType metadataType,
      Dictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      metadataType = metadataType.SubstituteGenericArguments(substitution);
      var corType = ConstructTypeForceLoadAssembly(metadataType);
      // The size comes from the runtime's type layout in the current app domain. A runtime that
      // cannot report it raises an unsupported-runtime error.
      if (corType.TryGetSizeOf(myEval.GetThread().GetAppDomain(), out var size))
        return (uint) size; 

      throw InterpreterErrors.UnsupportedRuntimeError_SizeOf();
    }

    /// <summary>
    /// Looks the name up in the user object store; an unknown name is an invalid-state error.
    /// </summary>
    public override ICorDebugValue GetUserObject(string name)
    {
      var obj = myUserObjects.GetObject(name);
      if (obj == null)
        throw InterpreterErrors.InvalidStateError($"There is no user object with name '{name}'");

      return obj.Value.Value;
    }

    public override bool CanBeTreatedAsAddress(ICorDebugValue originValue)
    {
      var type = originValue.Type();
      
      if (type >= CorElementType.ELEMENT_TYPE_BOOLEAN &&
          type <= CorElementType.ELEMENT_TYPE_U8 ||
          type == CorElementType.ELEMENT_TYPE_PTR)
        return true;
      
      return false;
    }

    /// <summary>
    /// Substitutes generic arguments and constructs the type, loading the generated assembly if
    /// needed, before allocating.
    /// </summary>
    public override ICorDebugValue NewObjectNoConstructor(IMetadataType metadataType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var corDebugType = ConstructTypeForceLoadAssembly(metadataType.SubstituteGenericArguments(substitution));
      return NewObjectNoConstructor(corDebugType);
    }

    /// <summary>
    /// Allocates an instance without running any constructor; CopyValueFromMemory and the pointer
    /// factory in NormalizeReturnValue then fill it in.
    /// </summary>
    private ICorDebugValue NewObjectNoConstructor(ICorDebugType corType)
    {
      return CorDebugTypeUtil.NewObjectNoConstructor(corType, myEvaluationContext);
    }
  }
}
