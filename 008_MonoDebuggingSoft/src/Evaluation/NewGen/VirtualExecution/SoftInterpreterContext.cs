/*
 * Runs the IL interpreter's value and frame operations against a paused debuggee through the soft
 * debugger protocol; locals, arguments, fields, arrays, calls, boxing and conversions all act on
 * mirrors of the current frame. The constructor builds two lookups once: symbol-file locals keyed
 * by IL index and the frame's visible variables keyed by name. GetLocalVariable joins the two
 * lookups and falls back to positional locals. Metadata types become TypeMirrors through
 * ConstructTypeForceLoadAssembly, which may load the generated assembly into the debuggee. Values
 * bound for typed slots pass through ConvertIfNeeded, and calls and object creations go through
 * ConstructMethod and PrepareArguments before a synchronous invocation; several features depend on
 * the debugger protocol version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;
using Mono.Debugging.Soft.Utils;
using Mono.Debugger.Soft;
using Debugger.Common.ManagedSymbols;

namespace Mono.Debugging.Soft.Evaluation.NewGen.VirtualExecution
{
  /// <summary>
  /// Created per evaluation frame; every lookup table is filled in the constructor and only read
  /// afterwards.
  /// </summary>
  public class SoftInterpreterContext : InterpreterContextBase<SoftEvaluationContext, Value>
  {
    /// <summary>
    /// Raw image of the assembly produced for the expression; null means no type can be
    /// force-loaded and such a lookup throws instead.
    /// </summary>
    [CanBeNull] private readonly byte[] myGeneratedAssembly;
    /// <summary>
    /// Count supplied by the caller and reported by GetLocalsCount; it is not derived from the
    /// frame's own locals.
    /// </summary>
    private readonly int myLocalsCount;
    [NotNull] private readonly IUserObjects<SoftEvaluationContext, TypeMirror, Value> myUserObjects;
    [NotNull] private readonly ILogger myLogger;

    /// <summary>
    /// Frame locals with the parameter entries stripped from the front, so position N is IL local N
    /// when no symbol mapping exists.
    /// </summary>
    [NotNull] [ItemNotNull] private readonly LocalVariable[] myLocalVariables;
    [NotNull] [ItemNotNull] private readonly ParameterInfoMirror[] myParameters;
    /// <summary>
    /// Keyed by IL index; when two symbol variables share an index, only the first one seen is
    /// kept.
    /// </summary>
    [NotNull] private readonly Dictionary<int, IManagedLocalVariable> myIndexedLocalSymbolVariables;
    /// <summary>
    /// Keyed by name; when two visible variables share a name, only the first one seen is kept,
    /// because the dictionary cannot hold duplicate keys.
    /// </summary>
    [NotNull] private readonly Dictionary<string, LocalVariable> myMonoLocalVariableByName;

    /// <summary>
    /// Both generic argument arrays stay empty unless the protocol is at least 2.12 and the method
    /// or its declaring type is generic.
    /// </summary>
    [NotNull] [ItemNotNull] private readonly IMetadataType[] myFrameGenericMethodArguments = EmptyArray<IMetadataType>.Instance;
    [NotNull] [ItemNotNull] private readonly IMetadataType[] myFrameGenericTypeArguments = EmptyArray<IMetadataType>.Instance;

    public SoftInterpreterContext([NotNull] SoftEvaluationContext evaluationContext, [NotNull] IClrArithmetic clrArithmetic,
                                  [NotNull] MetadataLoader metadataLoader, [CanBeNull] byte[] generatedAssembly, int localsCount,
                                  [NotNull] IUserObjects<SoftEvaluationContext, TypeMirror, Value> userObjects, [NotNull] ILogger logger)
      : base(evaluationContext, clrArithmetic, metadataLoader)
    {
      myGeneratedAssembly = generatedAssembly;
      myLocalsCount = localsCount;
      myUserObjects = userObjects;
      myLogger = logger;

      var frame = evaluationContext.Frame;
      var methodMirror = frame.Method;
      // Parameters are read first because their count is needed below to strip the parameter
      // entries from GetLocals.
      myParameters = methodMirror.GetParameters();

      var moduleInfo = evaluationContext.Session.AppDomainsManager.GetOrCreateModuleInfo(methodMirror.DeclaringType.Module);
      // The reader may be absent, for example with no symbol file, leaving the index map empty so
      // every local lookup falls back to IL position.
      var method = moduleInfo.Reader?.GetMethod((uint) methodMirror.MetadataToken);
      myIndexedLocalSymbolVariables = new Dictionary<int, IManagedLocalVariable>();
      if (method != null)
      {
        // Collects locals from the root scope and all nested scopes, so spilled or block-scoped
        // variables in inner scopes are also indexed.
        var locals = ManagedLocalScopeEx.GetLocalVariablesRecursive(method.RootScope);
        if (myLogger.IsTraceEnabled())
          myLogger.Trace("Managed local variables: " + string.Join("\n", locals.Select(variable => $"{variable.IlIndex} - {variable.Name}")));
        // Variables can have identical names in case of spilling (they won't be identical at same time)
        foreach (var localVar in locals)
        {
          // A second symbol entry for the same IL index is logged and ignored; the first scope
          // walk result wins.
          if (myIndexedLocalSymbolVariables.ContainsKey(localVar.IlIndex))
          {
            myLogger.Warn($"Variable with index {localVar.IlIndex} is already added to map (var name {localVar.Name}. Skipping");
            continue;
          }

          myIndexedLocalSymbolVariables[localVar.IlIndex] = localVar;
        }
      }

      // Drops one leading entry per parameter; with 2 parameters and 3 locals GetLocals yields 5
      // entries, this keeps the last 3, and IL local 2 maps to the fifth entry.
      myLocalVariables = methodMirror.GetLocals().Skip(myParameters.Length).ToArray();

      // Only variables visible at the current frame position are in this list, so a symbol local
      // whose name is not visible here misses the name lookup and takes the positional fallback.
      var variables = frame.GetVisibleVariables();
      if (myLogger.IsTraceEnabled())
        myLogger.Trace("Visible mono variables: " + string.Join("\n", variables.Select(variable => $"{variable.Index} - {variable.Name}")));
      myMonoLocalVariableByName = new Dictionary<string, LocalVariable>();
      foreach (var variable in variables)
      {
        // Variables cannot have identical names (ArgumentException: An item with the same key has already been added.)
        if (myMonoLocalVariableByName.ContainsKey(variable.Name))
        {
          myLogger.Warn($"Visible variable with name {variable.Name} is already added to variables by name map (il index {variable.Index})");
          continue;
        }

        myMonoLocalVariableByName[variable.Name] = variable;
      }

      // Older protocols cannot report generic arguments, so the empty defaults from the field
      // initialisers are kept.
      if (methodMirror.VirtualMachine.Version.AtLeast(2, 12))
      {
        if (methodMirror.IsGenericMethod)
          myFrameGenericMethodArguments = methodMirror.GetGenericArguments().Select(mirror => mirror.ToMetadataType(evaluationContext)).ToArray();
        if (methodMirror.DeclaringType.IsGenericType)
          myFrameGenericTypeArguments = methodMirror.DeclaringType.GetGenericArguments().Select(mirror => mirror.ToMetadataType(evaluationContext)).ToArray();
      }
    }

    public override IMetadataType[] GetFrameGenericTypeArguments() => myFrameGenericTypeArguments;
    public override IMetadataType[] GetFrameGenericMethodArguments() => myFrameGenericMethodArguments;

    /// <summary>
    /// Resolves an IL local index in two steps: symbol name first, then position. Example: IL index
    /// 3 named "x" in the symbol map, with "x" visible in the frame, returns that visible variable;
    /// if either lookup misses, position 3 of myLocalVariables is used.
    /// </summary>
    [NotNull]
    private LocalVariable GetLocalVariable(int index)
    {
      if (myIndexedLocalSymbolVariables.TryGetValue(index, out var localVar))
      {
        var name = localVar.Name;
        if (myMonoLocalVariableByName.TryGetValue(name, out var monoVar))
          return monoVar;
      }

      // Fall back to IL index (we may have no .pdb-file)
      if (index >= myLocalVariables.Length)
        throw InterpreterErrors.LocalVariableAccessError(index);

      // Index is already known to be below the array length here; negative indices are not checked
      // by this method.
      return myLocalVariables[index];
    }

    [NotNull]
    public override Value GetLocal(int index)
    {
      // Reads through the frame, so the value reflects the debuggee's current state at this frame.
      var localVar = GetLocalVariable(index);
      return EvaluationContext.Frame.GetValue(localVar);
    }

    public override void SetLocal(int index, [NotNull] Value value)
    {
      var localVar = GetLocalVariable(index);
      // The declared type of the Mono variable decides any primitive or enum conversion before the
      // frame write.
      var localVarType = localVar.Type;
      EvaluationContext.Frame.SetValue(localVar, ConvertPrimitiveIfNeeded(localVarType, value));
    }

    /// <summary>
    /// By-ref locals are never produced here (IsByRef is always false), so writing through the
    /// pointer is the same as assigning the local.
    /// </summary>
    public override void SetByRefLocalPointerToValue(int index, [NotNull] Value value)
    {
      SetLocal(index, value);
    }

    /// <summary>
    /// Only enum and primitive targets are converted; reference and struct values pass through
    /// unchanged, so object identity is kept.
    /// </summary>
    [NotNull]
    private Value ConvertPrimitiveIfNeeded([NotNull] TypeMirror targetTypeMirror, [NotNull] Value value)
    {
      if (targetTypeMirror.IsEnum || targetTypeMirror.IsPrimitive)
      {
        var underlyingType = targetTypeMirror.ToMetadataType(EvaluationContext);
        return ConvertIfNeeded(underlyingType, value);
      }

      return value;
    }

    /// <summary>
    /// Builds a TypeMirror for a metadata type. The callback given to ConstructTypeMirror receives
    /// the type: with no generated assembly it throws, otherwise it checks that method evaluation
    /// is allowed and then loads the generated assembly bytes into the debuggee through the
    /// debugging helper.
    /// </summary>
    [NotNull]
    private TypeMirror ConstructTypeForceLoadAssembly([NotNull] IMetadataType metadataType)
    {
      return metadataType.ConstructTypeMirror(EvaluationContext, type =>
      {
        if (myGeneratedAssembly == null)
          throw InterpreterErrors.InternalError($"Failed to load type {type}");

        EvaluationContext.AssertMethodEvaluationAllowed();
        EvaluationContext.Session.DebuggingHelper.LoadAssembly(EvaluationContext, myGeneratedAssembly);
      });
    }

    /// <summary>
    /// Only heap objects have an address here; primitives, structs and pointers throw
    /// NotImplemented.
    /// </summary>
    public override long GetValueAddress([NotNull] Value value)
    {
      if (value is ObjectMirror objectMoniker)
        return objectMoniker.Address;

      throw InterpreterErrors.NotImplemented("Taking address of this value is not supported");
    }

    [NotNull]
    private ParameterInfoMirror GetParameter(int index)
    {
      return myParameters[index];
    }

    [NotNull]
    public override Value GetArgument(int index)
    {
      // For instance methods IL argument 0 is this, so IL argument N maps to parameter N-1; for
      // static methods the indices match. Example: instance method, index 2 reads parameter 1;
      // static method, index 2 reads parameter 2.
      if (!EvaluationContext.Frame.Method.IsStatic)
      {
        if (index == 0) // this
          return EvaluationContext.Frame.GetThis();
        var parameter = GetParameter(index - 1);
        return EvaluationContext.Frame.GetValue(parameter);
      }

      var param = GetParameter(index);
      return EvaluationContext.Frame.GetValue(param);
    }

    public override void SetArgument(int index, [NotNull] Value value)
    {
      // Same index mapping as GetArgument; this is written without conversion, while parameters
      // are converted to their declared type first.
      if (!EvaluationContext.Frame.Method.IsStatic)
      {
        if (index == 0) // this
        {
          EvaluationContext.Frame.SetThis(value);
          return;
        }
        var parameter = GetParameter(index - 1);
        EvaluationContext.Frame.SetValue(parameter, ConvertPrimitiveIfNeeded(parameter.ParameterType, value));
        return;
      }

      var param = GetParameter(index);
      EvaluationContext.Frame.SetValue(param, ConvertPrimitiveIfNeeded(param.ParameterType, value));
    }

    /// <summary>
    /// A null reference is a PrimitiveValue holding null; IsNull, IsReferenceValue and
    /// GetReferenceAddress all rely on this shape.
    /// </summary>
    public override Value CreateNullReference()
    {
      return new PrimitiveValue(EvaluationContext.Domain.VirtualMachine, null);
    }

    public override Value CreatePrimitiveValue(object value)
    {
      return new PrimitiveValue(EvaluationContext.Domain.VirtualMachine, value);
    }

    /// <summary>
    /// Unwraps a value into a raw CLR object; enums yield their underlying value and pointers yield
    /// their address with isPointerAddress set, and anything else throws.
    /// </summary>
    public override object AsPrimitive(Value value, out bool isPointerAddress)
    {
      isPointerAddress = false;
      switch (value)
      {
        case EnumMirror enumMirror:
          return enumMirror.Value;
        case PointerValue pointer:
          isPointerAddress = true;
          return pointer.Address;
        case PrimitiveValue prim:
          return prim.Value;
      }

      throw InterpreterErrors.InternalError($"Value of type {value.GetType()} cannot be used as primitive");
    }

    [NotNull]
    public override string AsString(Value value)
    {
      if (value is StringMirror stringMirror)
        return stringMirror.Value;

      throw InterpreterErrors.VerificationError("String value is expected");
    }

    public override Value CreateStringValue(string value)
    {
      return EvaluationContext.Domain.CreateString(value);
    }

    public override bool IsZeroOrNull(Value value)
    {
      return value.IsZeroOrNull();
    }

    /// <summary>
    /// Always throws; no zero-fill of mirrored values is offered.
    /// </summary>
    public override void FillZeros(Value value)
    {
      throw InterpreterErrors.NotImplemented("Filling values with zeros is not supported");
    }

    /// <summary>
    /// Structs and other value mirrors are rejected, since only objects and null-holding primitives
    /// can represent references here.
    /// </summary>
    public override bool IsNull(Value value)
    {
      if (value is ObjectMirror || value is PrimitiveValue)
        return value.IsNull();
      throw InterpreterErrors.VerificationError("Null check must not be called on non-reference type values");
    }

    /// <summary>
    /// The type is resolved, possibly loading the generated assembly, but the result is the same
    /// untyped null PrimitiveValue as the parameterless overload.
    /// </summary>
    [NotNull]
    public override Value CreateNullReference(IMetadataType type, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var substituted = type.SubstituteGenericArguments(substitution);
      TypeMirror typeMirror = ConstructTypeForceLoadAssembly(substituted);
      return new PrimitiveValue(typeMirror.VirtualMachine, null);
    }

    /// <summary>
    /// Reads debuggee memory by wrapping the address in a PointerValue whose type points to the
    /// requested type and taking its Value, so the debuggee side performs the dereference.
    /// </summary>
    private Value ReadFromMemory(long address, IMetadataType underlyingPointerType)
    {
      var pointerType = underlyingPointerType.ToPointerType();
      var pointerTypeMirror = pointerType.ConstructTypeMirror(EvaluationContext);
      var pointerValue = new PointerValue(EvaluationContext.Frame.VirtualMachine, pointerTypeMirror, address);
      return pointerValue.Value;
    }

    [NotNull]
    public override Value CopyValueFromMemory(long address, ElementType elementType)
    {
      // Maps the element type, for example I4, to its well-known class type, then reads as that
      // type.
      var metadataTypeInfo = MetadataLoader.GetWellKnownType(elementType);
      var metadataClassType = metadataTypeInfo.ToClassType();
      return ReadFromMemory(address, metadataClassType);
    }

    [NotNull]
    public override Value CopyValueFromMemory(long address, IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      metadataType = metadataType.SubstituteGenericArguments(substitution);
      return ReadFromMemory(address, metadataType);
    }

    /// <summary>
    /// A null PrimitiveValue also counts as a reference, so a null constant can stand wherever a
    /// reference is expected.
    /// </summary>
    public override bool IsReferenceValue(Value value)
    {
      if (value is ObjectMirror)
        return true;
      if (value is PrimitiveValue prim)
        return prim.Value == null; // string finalizer case
      return false;
    }

    /// <summary>
    /// Returns the object address, or 0 for a null reference; both are unsigned so null compares as
    /// the lowest address.
    /// </summary>
    public override ulong GetReferenceAddress(Value referenceValue)
    {
      if (referenceValue is ObjectMirror objRef)
        return (ulong) objRef.Address;
      if (referenceValue is PrimitiveValue p && p.Value == null)
        return 0;

      throw InterpreterErrors.VerificationError("Reference value is expected");
    }

    /// <summary>
    /// Always throws, so any IL sequence that dereferences a managed pointer to an object stops
    /// evaluation here.
    /// </summary>
    public override Value GetReferenceFromAddress(long address)
    {
      // Just in case we have pending instruction like `ldloc.0, ldind.Ref` or `ldarg.0, ldfld Some._field`
      throw InterpreterErrors.InvalidStateError("Accessing a managed object by address is not supported");
    }

    /// <summary>
    /// Both memory write overloads and WriteReferenceAddressToMemory always throw; reading memory
    /// is supported but writing it is not.
    /// </summary>
    public override void CopyValueToMemory(long address, Value value, ElementType elementType)
    {
      throw InterpreterErrors.NotImplemented("Direct write operations into memory are not supported");
    }

    public override void CopyValueToMemory(long address, Value value, IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      throw InterpreterErrors.NotImplemented("Direct write operations into memory are not supported");
    }

    public override void WriteReferenceAddressToMemory(long address, Value value)
    {
      throw InterpreterErrors.NotImplemented("Direct write operations into memory are not supported");
    }

    /// <summary>
    /// Resolves the constructor against the substituted owner type, converts arguments to parameter
    /// types, and creates the instance on the evaluation thread; the finally block advances the
    /// debuggee timestamp whether creation succeeds or throws.
    /// </summary>
    public override Value NewObject(MethodSpecification ctor, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Value[] args)
    {
      try // Intermediate string evaluation affects GC, which may collect pinned objects (e.g. if value too big to be inlined)
      {
        var (ctorMethodMirror, ownerTypeMirror) = ConstructMethod(ctor, substitution /*instance */, EmptyArray<IMetadataType>.Instance /* ctors cannot be generic */);
        var preparedArgs = PrepareArguments(ctor, EmptyArray<IMetadataType>.Instance, substitution, args);
        return ownerTypeMirror.NewInstance(EvaluationContext.Thread, ctorMethodMirror, preparedArgs);
      }
      finally
      {
        EvaluationContext.Session.IncrementDebuggeeTimestamp();
      }
    }

    /// <summary>
    /// Allocates an instance of the substituted type without running a constructor, and, as in
    /// NewObject, advances the timestamp even on failure.
    /// </summary>
    public override Value NewObjectNoConstructor(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      try // Intermediate string evaluation affects GC, which may collect pinned objects (e.g. if value too big to be inlined)
      {
        var substituted = metadataType.SubstituteGenericArguments(substitution);
        TypeMirror typeMirror = ConstructTypeForceLoadAssembly(substituted);
        return typeMirror.NewInstance();
      }
      finally
      {
        EvaluationContext.Session.IncrementDebuggeeTimestamp();
      }
    }

    /// <summary>
    /// Resolves a field mirror by name on the substituted owner type. On protocol 2.23 or later, if
    /// that type is not initialized yet, its static constructor from metadata is first invoked
    /// through CallMethod with no arguments, so a later static read does not see an uninitialized
    /// type.
    /// </summary>
    [NotNull]
    private FieldInfoMirror GetFieldMirror([NotNull] FieldSpecification fieldSpecification, [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var classType = fieldSpecification.OwnerType.SubstituteGenericArguments(substitution);
      var typeMirror = ConstructTypeForceLoadAssembly(classType);
      FieldInfoMirror fieldMirror;
      if (EvaluationContext.Domain.VirtualMachine.Version.AtLeast(2, 23) && !typeMirror.IsInitialized)
      {
        // Call type initializer from metadata.
        if (classType is { Type: var ti })
        {
          // Takes the first class constructor found; a type without one skips the call and goes
          // straight to the field lookup.
          var cctor = ti.GetMethods().FirstOrDefault(method => method.IsClassConstructor());
          if (cctor != null)
            CallMethod(new MethodInstantiation(new MethodSpecification(cctor, classType, null)), substitution, new Value[0]);
        }
      }

      // Lookup is by name only, so generic substitution matters only for choosing the owner type
      // mirror.
      fieldMirror = typeMirror.GetField(fieldSpecification.Field.Name);
      if (fieldMirror == null)
        throw InterpreterErrors.VerificationError($"Field {fieldSpecification.Field} is not found in type mirror {classType}");

      return fieldMirror;
    }
    
    [NotNull]
    public override Value GetFieldValue([NotNull] FieldSpecification fieldSpecification, [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution, [NotNull] Value objRef)
    {
      // Objects use a resolved field mirror; structs are read by field name directly from the
      // mirror, with no type resolution; a null reference is reported as a NullReferenceException
      // inside the evaluated code rather than an interpreter fault.
      switch (objRef)
      {
        case ObjectMirror obj:
        {
          var fieldMirror = GetFieldMirror(fieldSpecification, substitution);
          return obj.GetValue(fieldMirror);
        }
        case StructMirror structMirror:
        {
          return structMirror[fieldSpecification.Field.Name];
        }
        case PrimitiveValue prim when prim.Value == null:
          throw InterpreterErrors.ExpectedException(new NullReferenceException());
      }

      throw InterpreterErrors.VerificationError($"Unexpected value {objRef} for field operation");
    }

    public override void SetFieldValue([NotNull] FieldSpecification fieldSpecification, [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution, [NotNull] Value objRef, [NotNull] Value valueToSet)
    {
      // Same dispatch as GetFieldValue; the value is stored as given, without primitive conversion
      // to the field type.
      switch (objRef)
      {
        case ObjectMirror obj:
        {
          var fieldMirror = GetFieldMirror(fieldSpecification, substitution);
          obj.SetValue(fieldMirror, valueToSet);
          break;
        }
        case StructMirror structMirror:
        {
          structMirror[fieldSpecification.Field.Name] = valueToSet;
          break;
        }
        case PrimitiveValue prim when prim.Value == null:
          throw InterpreterErrors.ExpectedException(new NullReferenceException());
        default:
          throw InterpreterErrors.VerificationError($"Unexpected value {objRef} for field operation");
      }
    }

    /// <summary>
    /// Both static accessors go through GetFieldMirror, so on newer protocols the first access may
    /// also run the type's static constructor.
    /// </summary>
    public override Value GetStaticFieldValue([NotNull] FieldSpecification fieldSpecification, [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var fieldMirror = GetFieldMirror(fieldSpecification, substitution);
      return fieldMirror.DeclaringType.GetValue(fieldMirror);
    }

    public override void SetStaticFieldValue([NotNull] FieldSpecification fieldSpecification, [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Value valueToSet)
    {
      var fieldMirror = GetFieldMirror(fieldSpecification, substitution);
      fieldMirror.DeclaringType.SetValue(fieldMirror, valueToSet);
    }

    /// <summary>
    /// Builds a one-dimensional array by calling the method from GetArrayCreateInstanceMethod with
    /// the element type object and the size, so the array is created by code running in the
    /// debuggee.
    /// </summary>
    public override Value NewSzArray(IMetadataType elementType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, int size)
    {
      var arrayCreateInstanceMethod = GetArrayCreateInstanceMethod();

      var elementTypeObject = EvaluationContext.Session.DebuggingHelper.GetTypeObject(EvaluationContext, elementType.SubstituteGenericArguments(substitution));
      var sizeValue = CreatePrimitiveValue(size);

      return CallMethod(new MethodInstantiation(new MethodSpecification(arrayCreateInstanceMethod)), substitution, new[] {elementTypeObject, sizeValue});
    }

    /// <summary>
    /// Length is cast to uint; a non-array value throws a verification error.
    /// </summary>
    public override uint GetArrayLength(Value arrayValue)
    {
      if (arrayValue is ArrayMirror arrayMirror)
        return (uint) arrayMirror.Length;
      throw InterpreterErrors.VerificationError("Array value is expected");
    }

    /// <summary>
    /// Linear scan over all methods of the type, skipping null entries; a token with no match
    /// throws instead of returning null.
    /// </summary>
    [NotNull]
    private MethodMirror GetMethodByToken([NotNull] TypeMirror typeMirror, uint token)
    {
      var methods = typeMirror.GetMethods();
      foreach (var method in methods)
      {
        if (method != null && method.MetadataToken == token)
          return method;
      }

      throw InterpreterErrors.VerificationError($"Method with token {token} not found in type {typeMirror.FullName}");
    }

    /// <summary>
    /// Returns the method mirror and the mirror of its substituted owner type. With method generic
    /// arguments, which require protocol 2.24, each argument is substituted, resolved to a
    /// TypeMirror, and the method is instantiated from them.
    /// </summary>
    private (MethodMirror, TypeMirror) ConstructMethod([NotNull] MethodSpecification methodSpecification, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, [NotNull] IMetadataType[] methodGenericArguments)
    {
      var classType = methodSpecification.OwnerType.SubstituteGenericArguments(substitution);

      var ownerTypeMirror = ConstructTypeForceLoadAssembly(classType);
      if (ownerTypeMirror == null)
      {
        myLogger.Trace("ownerTypeMirror is null for type " + classType.AssemblyQualifiedName);
        throw InterpreterErrors.InvalidStateError($"Type {classType.AssemblyQualifiedName} cannot be accessed by debugger");
      }

      var ctorMethodMirror = GetMethodByToken(ownerTypeMirror, methodSpecification.Method.Token.Value);
      if (methodGenericArguments.Length > 0)
      {
        if (!EvaluationContext.Domain.VirtualMachine.Version.AtLeast(2, 24))
          throw InterpreterErrors.InvalidStateError($"Calling of generic methods is supported since Mono debugging protocol version 2.24 (current is {EvaluationContext.Domain.VirtualMachine.Version})");
        var genericArguments = new TypeMirror[methodGenericArguments.Length];
        for (var i = 0; i < methodGenericArguments.Length; i++)
          genericArguments[i] = ConstructTypeForceLoadAssembly(methodGenericArguments[i].SubstituteGenericArguments(substitution));
        ctorMethodMirror = ctorMethodMirror.MakeGenericMethod(genericArguments);
      }

      return (ctorMethodMirror, ownerTypeMirror);
    }

    /// <summary>
    /// Argument i is converted to the type of parameter i, so the array must exclude this.
    /// Parameter types get method generic arguments substituted first, then the caller's type
    /// substitution.
    /// </summary>
    [NotNull]
    private Value[] PrepareArguments([NotNull] MethodSpecification methodSpecification, 
                                     [NotNull] IMetadataType[] methodInstantiationArguments,
                                     [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
                                     [NotNull] Value[] argsExceptThis)
    {
      var preparedArgumentsExceptThis = new Value[argsExceptThis.Length];
      for (var index = 0; index < argsExceptThis.Length; index++)
        preparedArgumentsExceptThis[index] = ConvertIfNeeded(methodSpecification.Method.Parameters[index].Type
                                               .SubstituteGenericArguments(methodSpecification, methodInstantiationArguments)
                                               .SubstituteGenericArguments(substitution), argsExceptThis[index]);

      return preparedArgumentsExceptThis;
    }

    [NotNull]
    public override Value CallMethod([NotNull] MethodInstantiation methodInstantiation,
                                     [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
                                     [NotNull] Value[] args)
    {
      var (methodMirror, ownerTypeMirror) = ConstructMethod(methodInstantiation.MethodSpecification, substitution, methodInstantiation.GenericArguments);
      Mirror methodOwnerMirror;
      Value[] argumentsExceptThis;
      // Static calls use the owner type as target and pass all arguments; instance calls take
      // args[0] as target, convert it to the owner type, and pass the rest.
      if (methodInstantiation.MethodSpecification.Method.IsStatic)
      {
        methodOwnerMirror = ownerTypeMirror;
        argumentsExceptThis = args;
      }
      else
      {
        var invocationTarget = args[0];
        invocationTarget = ConvertIfNeeded(methodInstantiation.MethodSpecification.OwnerType, invocationTarget);
        // A target that is not invocable, such as a null reference, fails here with a verification
        // error before any invocation is attempted.
        methodOwnerMirror = invocationTarget.IsInvocable() ? invocationTarget : null;
        if (methodOwnerMirror == null)
          throw InterpreterErrors.VerificationError("Invocable object is expected as first argument");
        argumentsExceptThis = args.Skip(1).ToArray();
      }

      argumentsExceptThis = PrepareArguments(methodInstantiation.MethodSpecification, methodInstantiation.GenericArguments, substitution, argumentsExceptThis);

      // The final true argument is passed to SoftMethodCall as given; the call object carries
      // method, target and converted arguments.
      var softMethodCall = new SoftMethodCall(Logger.GetLogger<SoftMethodCall>(), EvaluationContext, methodMirror, methodOwnerMirror, argumentsExceptThis, true);

      // Blocks until the call completes or the evaluation timeout from the options elapses;
      // ThrowIfException turns an exception thrown in the debuggee into an error here before the
      // result is returned.
      var result = (SoftOperationResult) EvaluationContext.Session.Adapter.InvokeSync(softMethodCall, EvaluationContext.Options.EvaluationTimeout);
      return result.ThrowIfException(EvaluationContext.Session.Adapter, EvaluationContext).Result;
    }

    /// <summary>
    /// Returns false, leaving the normal path to the caller, on protocol 2.15 or later or when
    /// neither the target's type, the owner type nor the method is generic; otherwise invokes the
    /// method by name through the invocator and returns its result.
    /// </summary>
    public override bool TryPerformSimplifiedInstanceCall(MethodInstantiation methodInstantiation, Value thisArg, Value[] args, bool virtualCall, out Value returnValue)
    {
      returnValue = null;

      // We can't replace thisArg by string constant as a frame stores the value by reference: ArgumentTypeException: Argument 'value' is not a subclass of System.String
      if (EvaluationContext.Frame.VirtualMachine.Version.AtLeast(2, 15))
        return false;

      if (!thisArg.Type.IsGenericType && methodInstantiation.MethodSpecification.OwnerType.Arguments.Length == 0 && methodInstantiation.GenericArguments.Length == 0)
        return false;

      var result = EvaluationContext.Session.Adapter.Invocator.InvokeInstanceMethod(EvaluationContext, thisArg, methodInstantiation.MethodSpecification.Method.Name, args).Result;
      returnValue = result;

      return true;
    }

    /// <summary>
    /// With no target type the value is boxed as is; otherwise the value is converted to that type
    /// first, for example an int into an enum, and boxed with the resolved mirror.
    /// </summary>
    public override Value Box(Value value, IMetadataType reinterpretAsType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      if (reinterpretAsType == null)
        return EvaluationContext.Domain.CreateBoxedValue(value);

      reinterpretAsType = reinterpretAsType.SubstituteGenericArguments(substitution);

      TypeMirror typeMirror = ConstructTypeForceLoadAssembly(reinterpretAsType);
      var valueConverted = ConvertIfNeeded(reinterpretAsType, value);
      return EvaluationContext.Domain.CreateBoxedValue(valueConverted, typeMirror);
    }

    /// <summary>
    /// Returns the value unchanged; no separate boxing step is made for a this argument.
    /// </summary>
    public override Value BoxThis(Value value, IMetadataType reinterpretAsType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      return value;
    }

    /// <summary>
    /// Same unwrapping as AsPrimitive but returns null instead of throwing, which ConvertIfNeeded
    /// uses as the signal that no conversion applies.
    /// </summary>
    [CanBeNull]
    private object GetPrimitiveValue(Value value)
    {
      switch (value)
      {
        case EnumMirror enumMirror:
          return enumMirror.Value;
        case PointerValue pointerValue:
          return pointerValue.Address;
        case PrimitiveValue prim:
          return prim.Value;
      }

      return null;
    }

    [NotNull]
    public override Value NormalizeReturnValue(IMetadataType returnType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, [NotNull] Value returnValue)
    {
      // Pointer returns arrive as plain numbers; the value is converted to a 64-bit integer and
      // wrapped as a PointerValue of the substituted pointer type. Example: a return of 4096
      // becomes a pointer to address 4096.
      if (returnType is IMetadataPointerType pointerType)
      {
        var pointerTypeMirror = pointerType.SubstituteGenericArguments(substitution).ConstructTypeMirror(EvaluationContext);
        var primValue = AsPrimitive(returnValue, out _);
        var longValue = (long) ClrArithmetic.Conv(primValue, ElementType.I8);
        return new PointerValue(EvaluationContext.Frame.VirtualMachine, pointerTypeMirror, longValue);
      }

      return ConvertIfNeeded(returnType.SubstituteGenericArguments(substitution), returnValue);
    }

    /// <summary>
    /// Converts primitive-like values to the exact target type and leaves objects and structs
    /// untouched. Enums: the raw value is converted to the underlying element type and wrapped in
    /// an enum mirror. Primitives: Boolean through R8, or I/U, are converted with ClrArithmetic, so
    /// an int 5 stored to a long target becomes a long 5.
    /// </summary>
    [NotNull]
    private Value ConvertIfNeeded([NotNull] IMetadataType targetType, [NotNull] Value value)
    {
      var primValue = GetPrimitiveValue(value);
      if (primValue == null)
        return value;

      if (targetType.IsEnum())
      {
        var underlyingEnumType = targetType.GetUnderlyingEnumType();
        var elementType = GetElementType(underlyingEnumType);

        var underlyingValue = ClrArithmetic.Conv(primValue, elementType);

        var typeMirror = ConstructTypeForceLoadAssembly(targetType);
        return EvaluationContext.Domain.VirtualMachine.CreateEnumMirror(typeMirror, new PrimitiveValue(EvaluationContext.Domain.VirtualMachine, underlyingValue));
      }

      var targetElementType = GetElementType(targetType);
      // Any other element type, such as a class or a struct, falls through and returns the
      // original value unchanged.
      if (targetElementType >= ElementType.Boolean && targetElementType <= ElementType.R8 || targetElementType is ElementType.I or ElementType.U)
      {
        var preparedValue = ClrArithmetic.Conv(primValue, targetElementType);
        return new PrimitiveValue(EvaluationContext.Domain.VirtualMachine, preparedValue);
      }

      return value;
    }

    public override int GetLocalsCount() => myLocalsCount;

    [NotNull]
    public override IMetadataType GetValueMetadataType([NotNull] Value value)
    {
      // Reports the runtime type of the mirror, not the static type of the slot it came from.
      return value.Type.ToMetadataType(EvaluationContext);
    }

    /// <summary>
    /// Multi-dimensional indices are flattened to one absolute index, and exactly one element is
    /// fetched at that position.
    /// </summary>
    [NotNull]
    public override Value GetArrayElement(Value arrayReference, params int[] indices)
    {
      if (arrayReference is ArrayMirror arrayMirror)
        return arrayMirror.GetValues(arrayMirror.GetAbsoluteIndex(indices), 1)[0];

      throw InterpreterErrors.VerificationError("Array reference is expected");
    }

    /// <summary>
    /// Writes a one-element range at the flattened index; the value is stored without conversion to
    /// the element type.
    /// </summary>
    public override void SetArrayElement(Value arrayReference, Value newValue, params int[] indices)
    {
      if (arrayReference is ArrayMirror arrayMirror)
      {
        arrayMirror.SetValues(arrayMirror.GetAbsoluteIndex(indices), new[] { newValue });
        return;
      }

      throw InterpreterErrors.VerificationError("Array reference is expected");
    }

    /// <summary>
    /// A boxed primitive or pointer arrives as a StructMirror, and its first field holds the raw
    /// value; any other value, including boxed user structs, is returned unchanged.
    /// </summary>
    public override Value Unbox(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Value value)
    {
      if (value is StructMirror structMirror && (value.Type.IsPrimitive || value.Type.IsPointer))
      {
        return structMirror.Fields.FirstOrDefault() ?? throw InterpreterErrors.VerificationError($"There is no fields in primitive boxed value of type {value.Type}");
      }

      return value;
    }

    /// <summary>
    /// Always throws; raw object copies are not offered in this context.
    /// </summary>
    public override void CopyTo(Value source, Value dest)
    {
      throw InterpreterErrors.NotImplemented("Raw object copying is not supported in Mono-based debuggers");
    }

    /// <summary>
    /// Always an empty set; no COM interfaces are reported for any value.
    /// </summary>
    [NotNull]
    public override ISet<IMetadataType> GetComInterfaces(Value value)
    {
      return EmptySet<IMetadataType>.Instance;
    }

    public override Value GetTypeObject(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      return EvaluationContext.Session.DebuggingHelper.GetTypeObject(EvaluationContext, metadataType.SubstituteGenericArguments(substitution));
    }

    public override Value GetMethodInfo(MethodInstantiation method, IMetadataType genericType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      return EvaluationContext.Session.DebuggingHelper.GetMethodInfo(EvaluationContext, method, genericType, substitution);
    }

    public override Value GetFieldInfo(FieldSpecification field, IMetadataType genericType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      return EvaluationContext.Session.DebuggingHelper.GetFieldInfo(EvaluationContext, field, genericType, substitution);
    }

    /// <summary>
    /// The function pointer is requested by assembly full name, owner type full name and method
    /// token, so the method's generic arguments are not passed.
    /// </summary>
    public override Value GetMethodAddress(MethodInstantiation methodInstantiation, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var ownerType = methodInstantiation.MethodSpecification.OwnerType.SubstituteGenericArguments(substitution);
      var delegateValue = EvaluationContext.Session.DebuggingHelper.GetMethodFunctionPointer(EvaluationContext, ownerType.Type.Assembly.AssemblyName.FullName, ownerType.FullName,
                                                                                             (int) methodInstantiation.MethodSpecification.Method.Token.Value);
      return delegateValue;
    }

    public override Value CreateDelegateValue(MethodInstantiation targetMethod, 
                                              IDictionary<IMetadataGenericArgument, IMetadataType> substitution, 
                                              IMetadataClassType delegateType,
                                              /* may be null for static method */ Value targetObjectCanBeNull)
    {
      // A null target is forwarded as is for static methods; the debugging helper builds the
      // delegate inside the debuggee.
      return EvaluationContext.Session.DebuggingHelper.CreateDelegateForMethod(EvaluationContext, targetMethod, delegateType, substitution, targetObjectCanBeNull);
    }

    /// <summary>
    /// Requires protocol 2.46; the type is resolved, possibly loading the generated assembly, and
    /// the runtime reports the size of its values.
    /// </summary>
    public override uint SizeOf(IMetadataClassType metadataType, Dictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      metadataType = metadataType.SubstituteGenericArguments(substitution);

      if (!EvaluationContext.Domain.VirtualMachine.Version.AtLeast(2, 46))
        throw InterpreterErrors.UnsupportedRuntimeError_SizeOf();

      var typeMirror = ConstructTypeForceLoadAssembly(metadataType);
      return (uint) typeMirror.GetValueSize();
    }

    /// <summary>
    /// Named user objects come from the injected store; an unknown name throws rather than yielding
    /// null.
    /// </summary>
    public override Value GetUserObject(string name)
    {
      var userObject = myUserObjects.GetObject(name);
      if (userObject == null)
        throw InterpreterErrors.InvalidStateError($"There is no user object with name '{name}'");
      return userObject.Value;
    }

    /// <summary>
    /// By-ref values are never created here, so dereferencing returns the value itself.
    /// </summary>
    public override Value DereferenceByRef(Value value) => value;
    public override bool IsByRef(Value value) => false;

    /// <summary>
    /// Pointers and non-null primitives can act as addresses; a null primitive is a null reference
    /// and is excluded.
    /// </summary>
    public override bool CanBeTreatedAsAddress(Value originValue)
    {
      return originValue switch
             {
               PointerValue => true,
               PrimitiveValue ptr when ptr.Value != null => true,
               _ => false
             };
    }
  }
}
