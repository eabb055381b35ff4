/*
 * Connects the IL interpreter to a live Mono soft-debugger stack frame. Every local, argument,
 * field, array, allocation and call the interpreter performs on Value objects becomes a request
 * against the frame, its domain, type mirrors or the session's debugging helper. The constructor
 * snapshots the frame's parameters, locals, visible variables, symbol-file variables and generic
 * arguments, and the local and argument accessors map IL indices onto those snapshots. Metadata
 * types are first substituted with the caller's generic map, then mostly resolved through
 * ConstructTypeForceLoadAssembly, which can inject the generated assembly when a type is missing.
 * Values sent to the debuggee pass through ConvertIfNeeded, so primitives and enums arrive in the
 * element type the target expects.
 */
using System;
using JetBrains.Util.Extension;
using JetBrains.Util.Logging;
using JetBrains.Metadata.Reader.API;
using Mono.Debugger.Soft;
using System.Collections.Generic;
using System.Linq;
using Mono.Debugging.Client;
using Mono.Debugging.Client.ManagedSymbols;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using Mono.Debugging.StackFrameClasses;

namespace Mono.Debugging.Soft.Evaluation.NewGen.VirtualExecution
{
  /// <summary>
  /// Each instance is bound to the single frame of the evaluation context it was built with. All
  /// lookup tables are filled once in the constructor and never refreshed, so a context should not
  /// outlive that frame's state.
  /// </summary>
  public class SoftInterpreterContext : InterpreterContextBase<SoftEvaluationContext, Value>
  {
    /// <summary>
    /// Raw image that the type-load fallback injects into the debuggee when a type cannot be
    /// constructed. When it is null, that fallback throws instead.
    /// </summary>
    private readonly byte[] myGeneratedAssembly;
    /// <summary>
    /// Body of the method being interpreted, not of the frame's method. It is used only to report
    /// the interpreter's own local count.
    /// </summary>
    private readonly IMethodBody myContextMethodBody;
    private readonly IUserObjects<SoftEvaluationContext, TypeMirror, Value> myUserObjects;
    private readonly ILogger myLogger;

    /// <summary>
    /// Frame-method locals with the leading parameter entries removed, so position N here is IL
    /// local N.
    /// </summary>
    private readonly LocalVariable[] myLocalVariables;
    /// <summary>
    /// Parameters of the frame's method, in declaration order, excluding 'this'.
    /// </summary>
    private readonly ParameterInfoMirror[] myParameters;

    // For debug compiled code il index may differ from in code il index
    // First we try to get local mono variable by il index.
    // If such variable is not found, we try to get debug symbol variable by il index
    // and then try to get mono local variable by found variable name.
    // Indexed symbol variables (from pdb files)
    private readonly Dictionary<int, IManagedLocalVariable> myIndexedLocalSymbolVariables;

    // Visible mono variables except parameters
    private readonly Dictionary<string, LocalVariable> myMonoLocalVariableByName;

    /// <summary>
    /// These stay empty unless the VM protocol is at least 2.12 and the method or its declaring
    /// type is generic.
    /// </summary>
    private readonly IMetadataType[] myFrameGenericMethodArguments = EmptyArray<IMetadataType>.Instance;
    private readonly IMetadataType[] myFrameGenericTypeArguments = EmptyArray<IMetadataType>.Instance;

    /// <summary>
    /// The order matters: parameters are read before locals because their count decides how many
    /// leading entries of GetLocals are dropped.
    /// </summary>
    public SoftInterpreterContext(SoftEvaluationContext evaluationContext, IClrArithmetic clrArithmetic, MetadataLoader metadataLoader,
                                  byte[] generatedAssembly, IMethodBody contextMethodBody, IUserObjects<SoftEvaluationContext, TypeMirror, Value> userObjects, ILogger logger) : base(evaluationContext, clrArithmetic, metadataLoader)
    {
      myGeneratedAssembly = generatedAssembly;
      myContextMethodBody = contextMethodBody;

      myUserObjects = userObjects;
      myLogger = logger;


      var frame = evaluationContext.Frame;

      var method = frame.Method;
      myParameters = method.GetParameters();

      // The symbol reader may be missing, and the null-conditional then leaves methodSymbol null,
      // so the symbol map below simply stays empty.
      var appDomainModuleInfo = evaluationContext.Session.AppDomainsManager.GetOrCreateModuleInfo(method.DeclaringType.Module);
      var methodSymbol = appDomainModuleInfo.Reader?.GetMethod((uint) method.MetadataToken);
      // For C++/CLI it can be a null
      myIndexedLocalSymbolVariables = new Dictionary<int, IManagedLocalVariable>();
      if (methodSymbol != null)
      {
        // Walks every nested scope, so variables from inner blocks are indexed alongside top-level
        // ones.
        var symbolVariables = ManagedLocalScopeEx.GetLocalVariablesRecursive(methodSymbol.RootScope);
        // Guarded so that the joined string is built only when tracing is on.
        if (myLogger.IsTraceEnabled())
          myLogger.Trace("Managed local variables: " + string.Join("\n", symbolVariables.Select(variable => $"{variable.IlIndex} - {variable.Name}")));

        foreach (var variable in symbolVariables)
        {
          // The first symbol variable seen for an IL index wins; later ones with the same index
          // are logged and ignored.
          if (myIndexedLocalSymbolVariables.ContainsKey(variable.IlIndex))
            myLogger.Warn($"Variable with index {variable.IlIndex} is already added to map (var name {variable.Name}. Skipping");
          else
            myIndexedLocalSymbolVariables[variable.IlIndex] = variable;
        }
      }
      // Example: with 2 parameters and 5 entries from GetLocals, the array holds the last 3, and
      // index 0 maps to the third entry.
      myLocalVariables = method.GetLocals().Skip(myParameters.Length).ToArray();
      var variables = frame.GetVisibleVariables();

      if (myLogger.IsTraceEnabled())
        myLogger.Trace("Visible mono variables: " + string.Join("\n", variables.Select(variable => $"{variable.Index} - {variable.Name}")));
      myMonoLocalVariableByName = new Dictionary<string, LocalVariable>();
      foreach (var variable in variables)
      {
        // Shadowed names in nested scopes can repeat. The first visible variable keeps the name
        // and later ones are only logged, so a lookup by name resolves to the first.
        if (myMonoLocalVariableByName.ContainsKey(variable.Name))
          myLogger.Warn($"Visible variable with name {variable.Name} is already added to variables by name map (il index {variable.Index})");
        else
          myMonoLocalVariableByName[variable.Name] = variable;
      }

      // Generic argument queries are made only on protocol 2.12 or later. Older VMs leave both
      // arrays at their empty defaults.
      if (method.VirtualMachine.Version.AtLeast(2, 12))
      {
        if (method.IsGenericMethod)
        {
          myFrameGenericMethodArguments = method.GetGenericArguments().Select(mirror => TypeMirrorUtil.ToMetadataType(mirror, evaluationContext)).ToArray();
        }

        if (method.DeclaringType.IsGenericType)
        {
          myFrameGenericTypeArguments = method.DeclaringType.GetGenericArguments().Select(mirror => TypeMirrorUtil.ToMetadataType(mirror, evaluationContext)).ToArray();
        }
      }
    }

    public override IMetadataType[] GetFrameGenericTypeArguments()
    {
      return myFrameGenericTypeArguments;
    }

    public override IMetadataType[] GetFrameGenericMethodArguments()
    {
      return myFrameGenericMethodArguments;
    }

    /// <summary>
    /// Example: for index 3 with a symbol variable "count" at IL index 3, the visible variable
    /// named "count" is returned. Without that name match it falls back to myLocalVariables[3], or
    /// throws a local-access error when the index is past the end.
    /// </summary>
    private LocalVariable GetLocalVariable(int index)
    {
      if (myIndexedLocalSymbolVariables.TryGetValue(index, out var symbolVariable))
      {
        var name = symbolVariable.Name;
        if (myMonoLocalVariableByName.TryGetValue(name, out var localVariable))
          return localVariable;
      }

      if (index >= myLocalVariables.Length)
        throw InterpreterErrors.LocalVariableAccessError(index);

      return myLocalVariables[index];
    }

    /// <summary>
    /// Reads the current value of the resolved local directly from the frame.
    /// </summary>
    public override Value GetLocal(int index)
    {
      var localVariable = GetLocalVariable(index);

      return EvaluationContext.Frame.GetValue(localVariable);
    }

    /// <summary>
    /// The value is converted to the local's own type first. For example, an interpreter int 1
    /// stored into a bool local becomes a BOOLEAN primitive.
    /// </summary>
    public override void SetLocal(int index, Value value)
    {
      var localVariable = GetLocalVariable(index);
      var targetType = localVariable.Type;
      EvaluationContext.Frame.SetValue(localVariable, ConvertPrimitiveIfNeeded(targetType, value));
    }

    /// <summary>
    /// Only enum and primitive targets are converted. Reference and struct targets get the value
    /// unchanged.
    /// </summary>
    private Value ConvertPrimitiveIfNeeded(TypeMirror targetTypeMirror, Value value)
    {
      if (targetTypeMirror.IsEnum || targetTypeMirror.IsPrimitive)
      {
        var targetMetadataType = TypeMirrorUtil.ToMetadataType(targetTypeMirror, EvaluationContext);
        return ConvertIfNeeded(targetMetadataType, value);
      }

      return value;
    }

    // Here we try to construct needed type. If it fails, we try to inject our generated assembly.
    // Then second try to construct needed type.
    private TypeMirror ConstructTypeForceLoadAssembly(IMetadataType metadataType)
    {
      // The lambda is the fallback handed to ConstructTypeMirror. Its LoadAssembly result is
      // discarded, because only the side effect of loading the image matters here.
      return TypeMirrorUtil.ConstructTypeMirror(metadataType, EvaluationContext, type =>
      {
        if (myGeneratedAssembly == null)
          throw InterpreterErrors.InternalError($"Failed to load type {type}");

        var debuggingHelper = EvaluationContext.Session.GetDebuggingHelper(EvaluationContext, EvaluationContext.Session.Adapter);
        var _ = debuggingHelper.LoadAssembly(EvaluationContext, myGeneratedAssembly);
      });
    }

    /// <summary>
    /// No bounds check here: an out-of-range index surfaces as the array's own exception.
    /// </summary>
    private ParameterInfoMirror GetParameter(int index)
    {
      return myParameters[index];
    }

    /// <summary>
    /// Example: for an instance method, index 0 is 'this' and index 2 is parameter 1. For a static
    /// method, index 2 is parameter 2.
    /// </summary>
    public override Value GetArgument(int index)
    {
      /*
       Call instructions frame can have 'this' argument:
          IL_0000: ldarg.0
          IL_0001: call string A1::M1()
       */
      if (!EvaluationContext.Frame.Method.IsStatic)
      {
        if (index == 0)
          return EvaluationContext.Frame.GetThis();

        var parameterInfo = GetParameter(index - 1);
        return EvaluationContext.Frame.GetValue(parameterInfo);
      }
      else
      {
        var parameterInfo = GetParameter(index);
        return EvaluationContext.Frame.GetValue(parameterInfo);
      }
    }

    /// <summary>
    /// Uses the same index mapping as GetArgument. 'this' is written without conversion, while
    /// parameters are converted to their declared type.
    /// </summary>
    public override void SetArgument(int index, Value value)
    {
      if (!EvaluationContext.Frame.Method.IsStatic)
      {
        if (index == 0)
          EvaluationContext.Frame.SetThis(value);
        else
        {
          var parameterInfo = GetParameter(index - 1);
          EvaluationContext.Frame.SetValue(parameterInfo, ConvertPrimitiveIfNeeded(parameterInfo.ParameterType, value));
        }
      }
      else
      {
        var parameterInfo = GetParameter(index);
        EvaluationContext.Frame.SetValue(parameterInfo, ConvertPrimitiveIfNeeded(parameterInfo.ParameterType, value));
      }
    }

    /// <summary>
    /// An untyped null is represented as a PrimitiveValue holding null in the current domain.
    /// </summary>
    public override Value CreateNullReference()
    {
      return new PrimitiveValue(null, EvaluationContext.Domain);
    }

    public override Value CreatePrimitiveValue(object value)
    {
      return new PrimitiveValue(value, EvaluationContext.Domain);
    }

    /// <summary>
    /// The out flag lets callers tell a pointer address apart from an ordinary integer, because
    /// both come back as a number.
    /// </summary>
    public override object AsPrimitive(Value value, out bool isPointerAddress)
    {
      isPointerAddress = false;

      switch (value)
      {
        case EnumMirror enumMirror:   return enumMirror.Value;
        case PointerValue pointer:
          isPointerAddress = true;
          return pointer.Address;
        case PrimitiveValue primitive: return primitive.Value;
      }

      // Objects, strings, arrays and structs land here.
      throw InterpreterErrors.InternalError($"Value of type {value.GetType()} cannot be used as primitive");
    }

    /// <summary>
    /// Only a StringMirror qualifies. A null string reference, which arrives as a null
    /// PrimitiveValue, also fails verification.
    /// </summary>
    public override string AsString(Value value)
    {
      switch (value)
      {
        case StringMirror stringMirror:
          return stringMirror.Value;
      }

      throw InterpreterErrors.VerificationError("String value is expected");
    }

    public override Value CreateStringValue(string value)
    {
      return EvaluationContext.Domain.CreateString(value);
    }

    /// <summary>
    /// Example: a struct whose fields are an int 0 and a bool false counts as zero, because
    /// StructIsZero recurses into each field.
    /// </summary>
    public override bool IsZeroOrNull(Value value)
    {
      switch (value)
      {
        case ObjectMirror objectMirror: return IsNull(objectMirror);
        // An enum's zero test looks only at its first field, which is cast to PrimitiveValue.
        case EnumMirror enumMirror:     return PrimitiveIsZero((PrimitiveValue) enumMirror.Fields[0]);
        case PointerValue pointer:      return pointer.Address == 0;
        case PrimitiveValue primitive:  return PrimitiveIsZero(primitive);
        case StructMirror structMirror: return StructIsZero(structMirror);
      }

      throw InterpreterErrors.VerificationError("Unexpected value for zero-null check");
    }

    /// <summary>
    /// Any single non-zero or non-null field makes the whole struct non-zero. A struct with no
    /// fields counts as zero.
    /// </summary>
    private bool StructIsZero(StructMirror structMirror)
    {
      foreach (var field in structMirror.Fields)
      {
        if (!IsZeroOrNull(field))
          return false;
      }

      return true;
    }

    /// <summary>
    /// Each boxed CLR primitive is compared against its own default, so 0.0f, '\0' and false all
    /// count as zero.
    /// </summary>
    private bool PrimitiveIsZero(PrimitiveValue value)
    {
      switch (value.Value)
      {
        case null:       return true;
        case bool v:     return !v;
        case char v:     return v == default;
        case sbyte v:    return v == default;
        case byte v:     return v == default;
        case short v:    return v == default;
        case ushort v:   return v == default;
        case int v:      return v == default;
        case uint v:     return v == default;
        case long v:     return v == default;
        case ulong v:    return v == default;
        case float v:    return v == default;
        case double v:   return v == default;
        case nint v:     return v == default;
        case nuint v:    return v == default;
      }

      throw InterpreterErrors.InternalError($"Unexpected value {value.Value} for of primitive");
    }

    /// <summary>
    /// Only reference-like values are accepted. A non-null primitive or a struct is a verification
    /// error, not a false result.
    /// </summary>
    public override bool IsNull(Value value)
    {
      switch (value)
      {
        case ObjectMirror objectMirror: return objectMirror.Address == 0;
        case PrimitiveValue primitive when primitive.Value == null:
          return true;
      }

      throw InterpreterErrors.VerificationError("Null check must not be called on non-reference type values");
    }

    /// <summary>
    /// Unlike the untyped overload, this null carries the constructed type mirror of the
    /// substituted type.
    /// </summary>
    public override Value CreateNullReference(IMetadataType type, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var substitutedType = MetadataTypeUtil.SubstituteGenericArguments(type, substitution);
      return new PrimitiveValue(null, ConstructTypeForceLoadAssembly(substitutedType));
    }

    /// <summary>
    /// Wraps the underlying type in a pointer type, builds a PointerValue at the address and
    /// returns its dereferenced Value. It uses plain ConstructTypeMirror, so no assembly injection
    /// happens on this path.
    /// </summary>
    private Value ReadFromMemory(long address, IMetadataType underlyingPointerType)
    {
      var pointerType = MetadataEx.ToPointerType(underlyingPointerType);
      var typeMirror = TypeMirrorUtil.ConstructTypeMirror(pointerType, EvaluationContext);
      return new PointerValue(EvaluationContext.Frame.VirtualMachine, typeMirror, address).Value;
    }

    /// <summary>
    /// Example: ElementType.I4 resolves to the well-known type for that element type, and its class
    /// type is read through a pointer to it.
    /// </summary>
    public override Value CopyValueFromMemory(long address, ElementType elementType)
    {
      var typeInfoClassType = MetadataLoader.GetWellKnownType(elementType);
      var metadataClassType = MetadataEx.ToClassType(typeInfoClassType);
      return ReadFromMemory(address, metadataClassType);
    }

    public override Value CopyValueFromMemory(long address, IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      metadataType = MetadataTypeUtil.SubstituteGenericArguments(metadataType, substitution);
      return ReadFromMemory(address, metadataType);
    }


    /// <summary>
    /// Unlike IsNull, this never throws. Non-reference values just report false.
    /// </summary>
    public override bool IsReferenceValue(Value value)
    {
      switch (value)
      {
        case ObjectMirror:              return true;
        case PrimitiveValue primitive:  return primitive.Value == null;
      }

      return false;
    }
    
    /// <summary>
    /// A null reference reports address 0, matching ObjectMirror's null address.
    /// </summary>
    public override ulong GetReferenceAddress(Value referenceValue)
    {
      switch (referenceValue)
      {
        case ObjectMirror objectMirror:    return (ulong) objectMirror.Address;
        case PrimitiveValue primitive when primitive.Value == null:
          return 0;
      }

      throw InterpreterErrors.VerificationError("Reference value is expected");
    }

    /// <summary>
    /// Turning an address into a managed object is always rejected in this context.
    /// </summary>
    public override Value GetReferenceFromAddress(long address)
    {
      throw InterpreterErrors.InvalidStateError("Accessing to a managed object by address is not supported");
    }

    /// <summary>
    /// The finally block advances the debuggee timestamp even when the constructor throws, because
    /// the constructor may already have run code in the debuggee.
    /// </summary>
    public override Value NewObject(MethodSpecification ctor, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Value[] args)
    {
      try
      {
        var (constructorMethodMirror, declaringTypeMirror) = ConstructMethod(ctor, substitution, methodGenericArguments: EmptyArray<IMetadataType>.Instance);

        var argsForConstructor = PrepareArguments(ctor, EmptyArray<IMetadataType>.Instance, substitution, args);
        return declaringTypeMirror.NewInstance(EvaluationContext.Thread, constructorMethodMirror, argsForConstructor);
      }
      finally
      {
        EvaluationContext.Session.IncrementDebuggeeTimestamp();
      }
    }

    /// <summary>
    /// Allocates an instance of the substituted type without running a constructor, then advances
    /// the debuggee timestamp in every case.
    /// </summary>
    public override Value NewObjectNoConstructor(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      try
      {
        var substitutedType = MetadataTypeUtil.SubstituteGenericArguments(metadataType, substitution);
        var type = ConstructTypeForceLoadAssembly(substitutedType);
        return type.NewInstance();
      }
      finally
      {
        EvaluationContext.Session.IncrementDebuggeeTimestamp();
      }
    }

    /// <summary>
    /// Resolves the owner type and then the field by name. The owner's static constructor may run
    /// first, so merely reading a field can execute debuggee code.
    /// </summary>
    private FieldInfoMirror GetFieldMirror(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var substitutedClassType = MetadataTypeUtil.SubstituteGenericArguments(fieldSpecification.OwnerType, substitution);
      var typeMirror = ConstructTypeForceLoadAssembly(substitutedClassType);

      // Make sure that static constructor is called
      // .cctor is called on static fields set/get in .Net debugger
      // But in mono this leads to hanging of vm in issues
      // Here we try to call type initializer if vm supports InvokeStaticConstructor and declaring type is not initialized yet.
      // In all common cases type should be declared and .cctor should be called
      if (EvaluationContext.Domain.VirtualMachine.Version.AtLeast(2, 23) && !typeMirror.IsInitialized)
      {
        if (substitutedClassType is IMetadataClassType metadataClassType)
        {
          var typeInfo = metadataClassType.Type;
          var cctor = typeInfo.GetMethods().FirstOrDefault(method => method.IsClassConstructor());
          if (cctor != null)
            CallMethod(new MethodInstantiation(new MethodSpecification(cctor, substitutedClassType, null)), substitution, new Value[0]);
        }
      }

      // The field is matched by name only, not by signature.
      var fieldMirror = typeMirror.GetField(fieldSpecification.Field.Name) ?? throw InterpreterErrors.VerificationError($"Field {fieldSpecification.Field} is not found in type mirror {substitutedClassType}");

      return fieldMirror;
    }

    /// <summary>
    /// Instance fields of objects go through GetFieldMirror. Struct fields are read by name without
    /// resolving the owner type. A null receiver becomes an expected NullReferenceException for the
    /// interpreted code.
    /// </summary>
    public override Value GetFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Value objRef)
    {
      switch (objRef)
      {
        case ObjectMirror objectMirror:
          var fieldMirror = GetFieldMirror(fieldSpecification, substitution);
          return objectMirror.GetValue(fieldMirror);
        case StructMirror structMirror:
          return structMirror[fieldSpecification.Field.Name];
        case PrimitiveValue primitiveValue when primitiveValue.Value==null:
          throw InterpreterErrors.ExpectedException(new NullReferenceException());
      }

      throw InterpreterErrors.VerificationError($"Unexpected value {objRef} for field operation");
    }

    /// <summary>
    /// Follows the same dispatch as GetFieldValue. A struct receiver is updated through its
    /// indexer, which writes to that StructMirror value.
    /// </summary>
    public override void SetFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Value objRef, Value valueToSet)
    {
      switch (objRef)
      {
        case ObjectMirror objectMirror:
          var fieldMirror = GetFieldMirror(fieldSpecification, substitution);
          objectMirror.SetValue(fieldMirror, valueToSet);
          break;
        case StructMirror structMirror:
          structMirror[fieldSpecification.Field.Name] = valueToSet;
          break;
        case PrimitiveValue primitiveValue when primitiveValue.Value==null:
          throw InterpreterErrors.ExpectedException(new NullReferenceException());
        default:
          throw InterpreterErrors.VerificationError($"Unexpected value {objRef} for field operation");
      }
    }

    /// <summary>
    /// Static access uses the field's declaring type as the target, after GetFieldMirror has
    /// resolved it.
    /// </summary>
    public override Value GetStaticFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var fieldMirror = GetFieldMirror(fieldSpecification, substitution);
      return fieldMirror.DeclaringType.GetValue(fieldMirror);
    }

    public override void SetStaticFieldValue(FieldSpecification fieldSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Value valueToSet)
    {
      var fieldMirror = GetFieldMirror(fieldSpecification, substitution);
      fieldMirror.DeclaringType.SetValue(fieldMirror, valueToSet);
    }

    /// <summary>
    /// The array is created by invoking the method from GetArrayCreateInstanceMethod in the
    /// debuggee, with the element type's type object and the size as a primitive int.
    /// </summary>
    public override Value NewSzArray(IMetadataType elementType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, int size)
    {
      var arrayCreationMetadataMethod = GetArrayCreateInstanceMethod();

      var debuggingHelper = EvaluationContext.Session.GetDebuggingHelper(EvaluationContext, EvaluationContext.Session.Adapter);

      elementType = MetadataTypeUtil.SubstituteGenericArguments(elementType, substitution);
      var typeMirrorObject = debuggingHelper.GetTypeObject(EvaluationContext, elementType);
      var sizeObject = CreatePrimitiveValue(size);
      return CallMethod(new MethodInstantiation(new MethodSpecification(arrayCreationMetadataMethod)), substitution, new[] {typeMirrorObject, sizeObject});
    }

    /// <summary>
    /// The mirror's Length is cast to uint.
    /// </summary>
    public override uint GetArrayLength(Value arrayValue)
    {
      switch (arrayValue)
      {
        case ArrayMirror arrayMirror: return (uint) arrayMirror.Length;
      }

      throw InterpreterErrors.VerificationError("Array value is expected");
    }

    /// <summary>
    /// Linear scan over the type's methods comparing metadata tokens. Null entries are skipped by
    /// the null-conditional compare.
    /// </summary>
    private MethodMirror GetMethodByToken(TypeMirror typeMirror, uint token)
    {
      var methodMirrors = typeMirror.GetMethods();
      foreach (var methodMirror in methodMirrors)
      {
        if (methodMirror?.MetadataToken == token) return methodMirror;
      }

      throw InterpreterErrors.VerificationError($"Method with token {token} not found in type {typeMirror.FullName}");
    }

    /// <summary>
    /// Returns the method mirror together with the owner type mirror, so callers can use the type
    /// as the static call target or as the allocation target.
    /// </summary>
    private (MethodMirror, TypeMirror) ConstructMethod(MethodSpecification methodSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, IMetadataType[] methodGenericArguments)
    {
      var ownerClassType = MetadataTypeUtil.SubstituteGenericArguments(methodSpecification.OwnerType, substitution);
      var ownerTypeMirror = ConstructTypeForceLoadAssembly(ownerClassType);

      // A null here means the type mirror could not be produced even after the load fallback.
      if (ownerTypeMirror == null)
      {
        myLogger.Trace($"ownerTypeMirror is null for type " + ownerClassType.AssemblyQualifiedName);
        throw InterpreterErrors.InvalidStateError("Type " + ownerClassType.AssemblyQualifiedName + " cannot be accessed by debugger");
      }

      var methodMirror = GetMethodByToken(ownerTypeMirror, methodSpecification.Method.Token.Value);
      // Create generic method if needed.

      // Calling Generic methods is supported by Mono starting from version 2.24
      // See https://github.com/mono/mono/commit/88669f46ba48d5afda68bdef658d68e294bbdad5#diff-232642b80fe5f5a6d0ae43e559dba5d3
      if (methodGenericArguments.Length > 0)
      {
        if (!EvaluationContext.Domain.VirtualMachine.Version.AtLeast(2, 24))
        {
          throw InterpreterErrors.InvalidStateError($"Calling of generic methods is supported since Mono debugging protocol version 2.24 (current is {EvaluationContext.Domain.VirtualMachine.Version})");
        }

        var typeMirrors = new TypeMirror[methodGenericArguments.Length];
        for (int i = 0; i < methodGenericArguments.Length; i++)
        {
          var metadataType = methodGenericArguments[i];
          var substitutedMetadataType = MetadataTypeUtil.SubstituteGenericArguments(metadataType, substitution);
          typeMirrors[i] = ConstructTypeForceLoadAssembly(substitutedMetadataType);
        }

        methodMirror = methodMirror.MakeGenericMethod(typeMirrors);
      }

      return (methodMirror, ownerTypeMirror);
    }

    /// <summary>
    /// Assumes there are at least as many declared parameters as arguments. Each parameter type is
    /// substituted first with the method's own generic arguments and then with the outer map,
    /// before the value is converted to it.
    /// </summary>
    private Value[] PrepareArguments(MethodSpecification methodSpecification, IMetadataType[] methodInstantiationArguments, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Value[] argsExceptThis)
    {
      var valuesToPass = new Value[argsExceptThis.Length];
      for (var index = 0; index < argsExceptThis.Length; index++)
      {
        var parameterType = methodSpecification.Method.Parameters[index].Type;
        var substitutedType = MetadataTypeUtil.SubstituteGenericArguments(parameterType, methodSpecification, methodInstantiationArguments);
        substitutedType = MetadataTypeUtil.SubstituteGenericArguments(substitutedType, substitution);

        var value = argsExceptThis[index];
        value = ConvertIfNeeded(substitutedType, value);
        valuesToPass[index] = value;
      }

      return valuesToPass;
    }

    /// <summary>
    /// Static calls target the declaring type mirror with every argument. Instance calls take
    /// args[0] as the receiver and pass the remaining arguments.
    /// </summary>
    public override Value CallMethod(MethodInstantiation methodInstantiation, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Value[] args)
    {
      var (methodMirror, declaringTypeMirror) = ConstructMethod(methodInstantiation.MethodSpecification, substitution, methodGenericArguments: methodInstantiation.GenericArguments);

      IInvocableMethodOwnerMirror callTarget;
      Value[] argsExceptThis;

      if (methodInstantiation.MethodSpecification.Method.IsStatic)
      {
        callTarget = declaringTypeMirror;
        argsExceptThis = args;
      }
      else
      {
        var obj = args[0];
        // The receiver is converted to the owner type first, so a primitive receiver becomes a
        // properly typed primitive before the invocable check.
        obj = ConvertIfNeeded(methodInstantiation.MethodSpecification.OwnerType, obj);

        callTarget = obj as IInvocableMethodOwnerMirror;

        if (callTarget == null)
          throw InterpreterErrors.VerificationError("Invocable object is expected as first argument");

        argsExceptThis = args.Skip(1).ToArray();
      }

      argsExceptThis = PrepareArguments(methodInstantiation.MethodSpecification, methodInstantiation.GenericArguments, substitution, argsExceptThis);

      var call = new SoftMethodCall(Logger.GetLogger<SoftMethodCall>(), EvaluationContext, methodMirror, callTarget, argsExceptThis, false);

      // The call runs synchronously under the evaluation timeout. A debuggee exception is rethrown
      // through ThrowIfException rather than being returned as a value.
      var operationResult = EvaluationContext.Session.Adapter.InvokeSync(call, EvaluationContext.Options.EvaluationTimeout);
      var result = operationResult.ThrowIfException(EvaluationContext.Session.Adapter, EvaluationContext);
      return result.Result;
    }

    /// <summary>
    /// Without a target type the value is boxed as it is. Otherwise the value is converted to that
    /// type and boxed with the type mirror.
    /// </summary>
    public override Value Box(Value value, IMetadataType reinterpretAsType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      if (reinterpretAsType == null)
        return EvaluationContext.Domain.CreateBoxedValue(value);

      reinterpretAsType = MetadataTypeUtil.SubstituteGenericArguments(reinterpretAsType, substitution);

      var targetType = ConstructTypeForceLoadAssembly(reinterpretAsType);
      // Sometimes mono requires boxed values to be in correct primitive type format.
      // E.g. passing char as an object parameter leads to <type handle not found> exception
      var convertedValue = ConvertIfNeeded(reinterpretAsType, value);

      return EvaluationContext.Domain.CreateBoxedValue(convertedValue, targetType);
    }

    /// <summary>
    /// The receiver is passed through unchanged, because CallMethod accepts unboxed struct and
    /// primitive receivers directly.
    /// </summary>
    public override Value BoxThis(Value value, IMetadataType reinterpretAsType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      return value; // no need to box
    }

    /// <summary>
    /// Unlike AsPrimitive, this returns null for non-primitive values instead of throwing.
    /// ConvertIfNeeded relies on that to pass objects, strings and structs through untouched.
    /// </summary>
    private object GetPrimitiveValue(Value value)
    {
      switch (value)
      {
        case EnumMirror enumMirror:    return enumMirror.Value;
        case PointerValue pointer:     return pointer.Address;
        case PrimitiveValue primitive: return primitive.Value;
      }

      return null;
    }

    /// <summary>
    /// Example: for a Void* return type, a primitive 4096 is converted to a long with I8 and
    /// wrapped as a PointerValue at address 4096 of the substituted pointer type.
    /// </summary>
    public override Value NormalizeReturnValue(IMetadataType returnType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Value returnValue)
    {
      var unsafePtrUnsafePtrType = returnType as IMetadataPointerType;
      // return types "Unsafe.Func`2<Void*,Void*>" returns pointer address encapsulated in PrimitiveValue
      // There is no way to construct pointer from mono API, so we have to construct it.
      if (unsafePtrUnsafePtrType != null)
      {
        var type = unsafePtrUnsafePtrType;
        type = MetadataTypeUtil.SubstituteGenericArguments(type, substitution);
        var unsafePtrTypeMirror = TypeMirrorUtil.ConstructTypeMirror(type, EvaluationContext);

        var primitive = AsPrimitive(returnValue, out _);
        var address = (long) ClrArithmetic.Conv(primitive, ElementType.I8);
        return new PointerValue(EvaluationContext.Frame.VirtualMachine, unsafePtrTypeMirror, address);
      }

      // Non-pointer results are only converted to the substituted return type, so a returned int
      // for a char method becomes a CHAR primitive.
      var normalizedReturnType = MetadataTypeUtil.SubstituteGenericArguments(returnType, substitution);
      return ConvertIfNeeded(normalizedReturnType, returnValue);
    }

    /// <summary>
    /// Example: an int 2 headed for an enum with an int underlying type is converted to I4, wrapped
    /// as a PrimitiveValue and turned into an EnumMirror of that enum type.
    /// </summary>
    private Value ConvertIfNeeded(IMetadataType targetType, Value value)
    {
      // For null strings and objects converting to primitive obtains null
      var primitive = GetPrimitiveValue(value);
      if (primitive == null)
        return value;

      if (targetType.IsEnum())
      {
        var underlyingEnumType = targetType.GetUnderlyingEnumType();
        var underlyingEnumTypeElementType = GetElementType(underlyingEnumType);
        var convertedPrimitiveValue = ClrArithmetic.Conv(primitive, underlyingEnumTypeElementType);
        var enumTypeMirror = ConstructTypeForceLoadAssembly(targetType);
        return EvaluationContext.Domain.VirtualMachine.CreateEnumMirror(enumTypeMirror, new PrimitiveValue(convertedPrimitiveValue, EvaluationContext.Domain));
      }
      else
      {
        // Note that enum should not be copied as primitive value from memory and converted.
        // Creating enum value in VM instead, is more safe.
        var elementType = GetElementType(targetType);
        // Element types not listed, such as strings, classes or structs, fall through and return
        // the original value.
        switch (elementType)
        {
          case ElementType.I1:
          case ElementType.I2:
          case ElementType.I4:
          case ElementType.I8:
          case ElementType.U1:
          case ElementType.U2:
          case ElementType.U4:
          case ElementType.U8:
          case ElementType.R4:
          case ElementType.R8:
          case ElementType.CHAR:
          case ElementType.I:
          case ElementType.U:
          case ElementType.BOOLEAN:
          {
            // Real primitive. Convert if needed
            // Here we finish primitive boxing.
            primitive = ClrArithmetic.Conv(primitive, elementType);
            return new PrimitiveValue(primitive, EvaluationContext.Domain);
          }
        }
      }

      return value;
    }

    /// <summary>
    /// The count comes from the interpreted method body, not from the debuggee frame's locals.
    /// </summary>
    public override int GetLocalsCount()
    {
      return myContextMethodBody.LocalVariables.Length;
    }

    /// <summary>
    /// Maps the value's runtime type mirror back to a metadata type.
    /// </summary>
    public override IMetadataType GetValueMetadataType(Value value)
    {
      return TypeMirrorUtil.ToMetadataType(value.Type, EvaluationContext);
    }

    /// <summary>
    /// The indices are forwarded as given, so multi-dimensional arrays use one index per rank.
    /// </summary>
    public override Value GetArrayElement(Value arrayReference, params int[] indices)
    {
      switch (arrayReference)
      {
        case ArrayMirror arrayMirror: return arrayMirror[indices];
      }

      throw InterpreterErrors.VerificationError("Array reference is expected");
    }

    public override void SetArrayElement(Value arrayReference, Value newValue, params int[] indices)
    {
      switch (arrayReference)
      {
        case ArrayMirror arrayMirror: arrayMirror[indices] = newValue;
          return;
      }

      throw InterpreterErrors.VerificationError("Array reference is expected");
    }

    /// <summary>
    /// Only structs whose mirror type is primitive or a pointer are unwrapped to their first field.
    /// Any other value, including an ordinary struct, is returned unchanged.
    /// </summary>
    public override Value Unbox(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Value value)
    {
      // Some wrapped primitive types can be in boxed struct form. E.g. debug value of Nullable<char> is boxed struct with one field char.
      if (value is StructMirror structMirror && (value.Type.IsPrimitive || value.Type.IsPointer))
      {
        return structMirror.Fields.FirstOrDefault() ?? throw InterpreterErrors.VerificationError($"There is no fields in primitive boxed value of type {value.Type}");
      }

      return value;
    }

    /// <summary>
    /// No COM interfaces are ever reported for values in this context.
    /// </summary>
    public override ISet<IMetadataType> GetComInterfaces(Value value)
    {
      return EmptySet<IMetadataType>.Instance;
    }

    /// <summary>
    /// The type object comes from the debugging helper after substitution. NewSzArray uses the same
    /// path for array element types.
    /// </summary>
    public override Value GetTypeObject(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var debuggingHelper = EvaluationContext.Session.GetDebuggingHelper(EvaluationContext, EvaluationContext.Session.Adapter);
      return debuggingHelper.GetTypeObject(EvaluationContext, MetadataTypeUtil.SubstituteGenericArguments(metadataType, substitution));
    }

    /// <summary>
    /// The helper locates the method by the declaring assembly's full name, the type's full name
    /// and the method token, and returns the function pointer as a Value.
    /// </summary>
    public override Value GetMethodAddress(MethodInstantiation methodInstantiation, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var declaringType = MetadataTypeUtil.SubstituteGenericArguments(methodInstantiation.MethodSpecification.OwnerType, substitution);
      var debuggingHelper = EvaluationContext.Session.GetDebuggingHelper(EvaluationContext, EvaluationContext.Session.Adapter);

      var value = debuggingHelper.GetMethodFunctionPointer(EvaluationContext,
                                                           declaringType.Type.Assembly.AssemblyName.FullName,
                                                           declaringType.FullName,
                                                           (int) methodInstantiation.MethodSpecification.Method.Token.Value);
      return value;
    }

    /// <summary>
    /// Delegate creation is handled entirely by the debugging helper. The substitution map is
    /// passed through as given.
    /// </summary>
    public override Value CreateDelegateValue(MethodInstantiation targetMethod, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, IMetadataClassType delegateType, Value targetObjectCanBeNull)
    {
      var debuggingHelper = EvaluationContext.Session.GetDebuggingHelper(EvaluationContext, EvaluationContext.Session.Adapter);

      return debuggingHelper.CreateDelegateForMethod(EvaluationContext, targetMethod, delegateType, substitution, targetObjectCanBeNull);
    }

    /// <summary>
    /// Requires protocol 2.46 or later, and the size is read from the constructed type mirror's
    /// value size.
    /// </summary>
    public override uint SizeOf(IMetadataClassType metadataType, Dictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      metadataType = MetadataTypeUtil.SubstituteGenericArguments(metadataType, substitution);
      if (!EvaluationContext.Domain.VirtualMachine.Version.AtLeast(2, 46))
        throw InterpreterErrors.UnsupportedRuntimeError_SizeOf();

      var typeMirror = ConstructTypeForceLoadAssembly(metadataType);
      return (uint) typeMirror.GetValueSize();
    }

    /// <summary>
    /// Looks up a named user object and returns its Value. A missing name is reported as an
    /// invalid-state error.
    /// </summary>
    public override Value GetUserObject(string name)
    {
      var userObject = myUserObjects.GetObject(name);
      if (userObject == null)
        throw InterpreterErrors.InvalidStateError($"There is no user object with name '{name}'");

      return userObject.Value;
    }

    /// <summary>
    /// Pointers always qualify, and so does any non-null primitive. A null primitive does not, so a
    /// null reference is never treated as an address.
    /// </summary>
    public override bool CanBeTreatedAsAddress(Value originValue)
    {
      if (originValue is PointerValue) return true;

      // For empty signature calli instruction count is equal to function pointer address, returned as primitive long
      if (originValue is PrimitiveValue primitiveValue && primitiveValue.Value != null) return true;

      return false;
    }
  }
}
