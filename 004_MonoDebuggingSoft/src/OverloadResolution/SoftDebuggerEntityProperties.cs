/*
 * Describes soft debugger types, methods and parameters to the shared overload resolution engine,
 * all read from TypeMirror, MethodMirror and ParameterInfoMirror. It covers primitive kinds,
 * generic parameters and arguments, arrays, pointers, nullables, inheritance and implicit
 * convertibility. Generic queries depend on the debuggee VM's protocol version, so several members
 * give non-generic answers on older VMs. Generic substitution builds a name-keyed map from a
 * definition's formal type parameters to actual arguments and passes it to
 * TypeMirrorUtil.SubstituteTypeParameters. Method parameters are substituted first, then class
 * parameters. SoftOverloadResolutionEngine binds the engine to these types.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation.OverloadResolution;
using Mono.Debugging.Soft.Metadata;
using Mono.Debugger.Soft;

namespace Mono.Debugging.Soft.OverloadResolution
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftDebuggerEntityProperties : DebuggerEntityProperties<Mono.Debugger.Soft.TypeMirror, Mono.Debugger.Soft.MethodMirror, Mono.Debugger.Soft.ParameterInfoMirror, Mono.Debugger.Soft.TypeMirror>
  {
    /// <summary>
    /// These are the generic interface definitions that single-dimensional arrays implement.
    /// IsArrayGenericInterface compares definition names against them.
    /// </summary>
    private const string IList1 = "System.Collections.Generic.IList`1";
    private const string IEnumerable1 = "System.Collections.Generic.IEnumerable`1";
    private const string ICollection1 = "System.Collections.Generic.ICollection`1";
    private const string IReadOnlyCollection1 = "System.Collections.Generic.IReadOnlyCollection`1";
    private const string IReadOnlyList1 = "System.Collections.Generic.IReadOnlyList`1";
    private const string Nullable = "System.Nullable`1";

    public override ISet<Mono.Debugger.Soft.TypeMirror> NewTypeSet()
    {
      // Uses the same full comparer as Equals, so set membership and Equals agree.
      return new HashSet<Mono.Debugger.Soft.TypeMirror>(TypeMirrorUtil.EqualityComparer);
    }

    public override ISet<Mono.Debugger.Soft.TypeMirror> NewTypeSetIgnoreSubstitution()
    {
      // Uses the definition-level comparer that TypeDefinitionEquals also calls, so the set and
      // that method agree.
      return new HashSet<Mono.Debugger.Soft.TypeMirror>(TypeMirrorUtil.OnlyDefinitionEqualityComparer);
    }

    public override bool Equals(Mono.Debugger.Soft.TypeMirror t1, Mono.Debugger.Soft.TypeMirror t2)
    {
      return TypeMirrorUtil.EqualityComparer.Equals(t1, t2);
    }

    public override bool TypeDefinitionEquals(Mono.Debugger.Soft.TypeMirror t1, Mono.Debugger.Soft.TypeMirror t2)
    {
      return TypeMirrorUtil.OnlyDefinitionEqualityComparer.Equals(t1, t2);
    }

    public override string GetTypeName(Mono.Debugger.Soft.TypeMirror type)
    {
      return type.FullName;
    }

    /// <summary>
    /// Checks in order: comparer equality, then numeric conversion through IsNumericConvertible,
    /// then the runtime's IsAssignableFrom. The first check that matches decides.
    /// </summary>
    public override bool IsImplicitlyConvertibleTo(Mono.Debugger.Soft.TypeMirror from, Mono.Debugger.Soft.TypeMirror to)
    {
      if (Equals(from, to))
        return true;

      if (IsNumericConvertible(from, to))
        return true;

      return to.IsAssignableFrom(from);
    }

    public override bool IsSByte(Mono.Debugger.Soft.TypeMirror t)
    {
      // Primitive kinds are recognised by IsPrimitive plus the simple runtime name. For example, a
      // type named Int32 counts as int only if it is also primitive, so a user type with that name
      // is not mistaken for it.
      return t.IsPrimitive && t.Name == "SByte";
    }

    public override bool IsShort(Mono.Debugger.Soft.TypeMirror t)
    {
      return t.IsPrimitive && t.Name == "Int16";
    }

    public override bool IsInt(Mono.Debugger.Soft.TypeMirror t)
    {
      return t.IsPrimitive && t.Name == "Int32";
    }

    public override bool IsLong(Mono.Debugger.Soft.TypeMirror t)
    {
      return t.IsPrimitive && t.Name == "Int64";
    }

    public override bool IsByte(Mono.Debugger.Soft.TypeMirror t)
    {
      return t.IsPrimitive && t.Name == "Byte";
    }

    public override bool IsUShort(Mono.Debugger.Soft.TypeMirror t)
    {
      return t.IsPrimitive && t.Name == "UInt16";
    }

    public override bool IsUInt(Mono.Debugger.Soft.TypeMirror t)
    {
      return t.IsPrimitive && t.Name == "UInt32";
    }

    public override bool IsULong(Mono.Debugger.Soft.TypeMirror t)
    {
      return t.IsPrimitive && t.Name == "UInt64";
    }

    public override bool IsFloat(Mono.Debugger.Soft.TypeMirror t)
    {
      return t.IsPrimitive && t.Name == "Single";
    }

    public override bool IsDouble(Mono.Debugger.Soft.TypeMirror t)
    {
      return t.IsPrimitive && t.Name == "Double";
    }

    public override bool IsDecimal(Mono.Debugger.Soft.TypeMirror t)
    {
      // Decimal is not a primitive in the runtime, so it is identified by being a value type with
      // that name in the System namespace.
      return t.IsValueType && t.Name == "Decimal" && t.Namespace == "System";
    }

    public override bool IsChar(Mono.Debugger.Soft.TypeMirror t)
    {
      return t.IsPrimitive && t.Name == "Char";
    }

    public override bool IsGenericMethod(Mono.Debugger.Soft.MethodMirror method)
    {
      // Below protocol version 2.12, every method is reported as non-generic.
      if (!method.VirtualMachine.Version.AtLeast(2, 12))
        return false;

      return method.IsGenericMethod;
    }

    public override ParameterInfoMirror[] GetParameters(Mono.Debugger.Soft.MethodMirror method)
    {
      return method.GetParameters();
    }

    public override Mono.Debugger.Soft.TypeMirror GetOpenParameterType(Mono.Debugger.Soft.MethodMirror method, int index)
    {
      // The index must be within the method's parameter list.
      return method.GetParameters()[index].ParameterType;
    }

    public override Mono.Debugger.Soft.TypeMirror[] GetMethodGenericParameters(Mono.Debugger.Soft.MethodMirror method)
    {
      /*
       * GetGenericMethodDefinition API doesn't exist for mono version 2.10.
       * Can't get method generic type definition for this vm,
       * so we have dependency on specific debugger version*/
      if (!method.VirtualMachine.Version.AtLeast(2, 15))
        return new Mono.Debugger.Soft.TypeMirror[0];

      // Returns the definition's formal type parameters, not the type arguments of this particular
      // instantiation.
      return method.GetGenericMethodDefinition().GetGenericArguments();
    }

    public override bool IsExplicitImplementation(Mono.Debugger.Soft.MethodMirror method)
    {
      // Any method that is both virtual and private is reported as an explicit implementation, and
      // no interface map is consulted.
      return method.IsVirtual && method.IsPrivate;
    }

    public override Mono.Debugger.Soft.TypeMirror GetDeclaringType(Mono.Debugger.Soft.MethodMirror method)
    {
      return method.DeclaringType;
    }

    public override bool IsParams(ParameterInfoMirror parameter)
    {
      // Every parameter is reported as non-params.
      return false;
    }

    public override bool IsOptional(ParameterInfoMirror parameter)
    {
      // A parameter counts as optional exactly when its attributes carry the HasDefault flag.
      return (parameter.Attributes & ParameterAttributes.HasDefault) != 0;
    }

    public override string GetParameterName(ParameterInfoMirror parameter)
    {
      return parameter.Name;
    }

    public override Mono.Debugger.Soft.TypeMirror GetParameterType(ParameterInfoMirror parameter)
    {
      return parameter.ParameterType;
    }

    /// <summary>
    /// On VMs before 2.12, and for non-generic owner types, this returns the formal type unchanged.
    /// For example, with OwnerType Foo&lt;string&gt; and formal parameter IList&lt;T&gt;, the map
    /// is {T: string} and the result is IList&lt;string&gt;.
    /// </summary>
    public override Mono.Debugger.Soft.TypeMirror SubstituteClassTypeParameters(ResolutionMethodInfo<Mono.Debugger.Soft.TypeMirror, Mono.Debugger.Soft.MethodMirror> candidate, Mono.Debugger.Soft.TypeMirror formalParameterType)
    {
      var type = candidate.OwnerType;
      if (!type.VirtualMachine.Version.AtLeast(2, 12) || !type.IsGenericType)
        return formalParameterType;

      // We have actual type and formal type. 
      // Here we build mapping from type params in formal type definition to actual type type arguments

      // What we want to do here, subsitute type parameters in formal type with types from actual instantiation
      // So we create mapping from formal type parameters to actual ones, and then do subsitution if the given type

      var instantiation = CreateInstantiationForType(type);

      return TypeMirrorUtil.SubstituteTypeParameters(formalParameterType, instantiation);
    }

    /// <summary>
    /// Pairs formal[i] with actual[i], keyed by the formal parameter's Name. It throws when the two
    /// counts differ or when a formal entry is not a type parameter. Because keys are names, a
    /// repeated name keeps only the last pairing.
    /// </summary>
    private IDictionary<string, Mono.Debugger.Soft.TypeMirror> CreateInstantiation(Mono.Debugger.Soft.TypeMirror[] formalTypeParameters, Mono.Debugger.Soft.TypeMirror[] actualTypeArguments)
    {
      if (formalTypeParameters.Length != actualTypeArguments.Length)
        throw new InvalidOperationException("Formal parameters count mismatches with actual type arguments count");

      var map = new Dictionary<string, Mono.Debugger.Soft.TypeMirror>(formalTypeParameters.Length);

      for (var i = 0; i < formalTypeParameters.Length; i++)
      {
        var formalArg = formalTypeParameters[i];
        if (!IsTypeParameter(formalArg))
          throw new InvalidOperationException($"Type {formalArg.Name} has to be type parameter");
        map[formalArg.Name] = actualTypeArguments[i];

      }

      return map;
    }

    private IDictionary<string, Mono.Debugger.Soft.TypeMirror> CreateInstantiationForMethod(Mono.Debugger.Soft.MethodMirror method, Mono.Debugger.Soft.TypeMirror[] actualTypeArguments)
    {
      // methodTypeArgs must have exactly as many entries as the generic method definition has type
      // parameters, or CreateInstantiation throws.
      var definition = method.GetGenericMethodDefinition();
      var formalTypeParameters = definition.GetGenericArguments();
      return CreateInstantiation(formalTypeParameters, actualTypeArguments);
    }

    private IDictionary<string, Mono.Debugger.Soft.TypeMirror> CreateInstantiationForType(Mono.Debugger.Soft.TypeMirror type)
    {
      // The type's own generic arguments serve as the actual arguments.
      return CreateInstantiationForType(type, type.GetGenericArguments());
    }

    private IDictionary<string, Mono.Debugger.Soft.TypeMirror> CreateInstantiationForType(Mono.Debugger.Soft.TypeMirror type, Mono.Debugger.Soft.TypeMirror[] actualTypeArguments)
    {
      var definition = type.GetGenericTypeDefinition();
      var formalTypeParameters = definition.GetGenericArguments();
      return CreateInstantiation(formalTypeParameters, actualTypeArguments);
    }

    /// <summary>
    /// Substitutes method type parameters first and then hands the result to
    /// SubstituteClassTypeParameters. For example, for Foo&lt;int&gt;.Bar&lt;M&gt; with
    /// methodTypeArgs [string], a formal Dictionary&lt;T, M&gt; first becomes Dictionary&lt;T,
    /// string&gt; and then Dictionary&lt;int, string&gt;.
    /// </summary>
    public override Mono.Debugger.Soft.TypeMirror SubstituteAllTypeParameters(ResolutionMethodInfo<Mono.Debugger.Soft.TypeMirror, Mono.Debugger.Soft.MethodMirror> candidate, Mono.Debugger.Soft.TypeMirror formalParameterType, Mono.Debugger.Soft.TypeMirror[] methodTypeArgs)
    {
      var result = formalParameterType;
      var mirror = formalParameterType;

      // With version zero (mono version 2.10) generic methods are not supported
      //
      // We have actual type and formal type. 
      // First, we process generic method type parameters if any
      if (mirror.VirtualMachine.Version.AtLeast(2, 12) && candidate.Method.IsGenericMethod)
      {
        // What we want to do here, subsitute type parameters in formal type with types from actual instantiation
        // So create mapping from formal type parameters to actual ones, and then do subsitution if the given type

        var instantiation = CreateInstantiationForMethod(candidate.Method, methodTypeArgs);
        result = TypeMirrorUtil.SubstituteTypeParameters(result, instantiation);
      }

      return SubstituteClassTypeParameters(candidate, result);
    }

    public override bool IsArrayType(Mono.Debugger.Soft.TypeMirror type)
    {
      return type.IsArray;
    }

    public override Mono.Debugger.Soft.TypeMirror GetArrayElementType(Mono.Debugger.Soft.TypeMirror arrayType)
    {
      return arrayType.GetElementType();
    }

    public override int GetArrayRank(Mono.Debugger.Soft.TypeMirror arrayType)
    {
      return arrayType.GetArrayRank();
    }

    public override bool IsArrayGenericInterface(Mono.Debugger.Soft.TypeMirror type)
    {
      // Compares the generic definition's full name, so IList<int> and IList<string> both match.
      var name = TypeMirrorUtil.GetTypeDefinitionFqn(type);
      return name == IList1 || name == ICollection1 || name == IEnumerable1 ||
             name == IReadOnlyList1 || name == IReadOnlyCollection1;
    }

    public override bool IsTypeParameter(Mono.Debugger.Soft.TypeMirror type)
    {
      return TypeMirrorUtil.IsGenericParameter(type);
    }

    public override bool IsMethodTypeParameter(Mono.Debugger.Soft.TypeMirror type, Mono.Debugger.Soft.MethodMirror method)
    {
      var index = GetMethodTypeParameterIndexImpl(type, method);
      return index >= 0;
    }

    public override bool IsPointerType(Mono.Debugger.Soft.TypeMirror type)
    {
      return type.IsPointer;
    }

    public override Mono.Debugger.Soft.TypeMirror GetPointerElementType(Mono.Debugger.Soft.TypeMirror pointerType)
    {
      return pointerType.GetElementType();
    }

    public override bool IsByRefType(Mono.Debugger.Soft.TypeMirror type)
    {
      return type.IsByRef;
    }

    public override Mono.Debugger.Soft.TypeMirror GetByRefElementType(Mono.Debugger.Soft.TypeMirror refType)
    {
      return refType.GetElementType();
    }

    public override bool IsConstructedType(Mono.Debugger.Soft.TypeMirror type)
    {
      return type.IsGenericType;
    }

    public override Mono.Debugger.Soft.TypeMirror[] GetConstructedTypeArguments(Mono.Debugger.Soft.TypeMirror constructedType)
    {
      return constructedType.GetGenericArguments();
    }

    public override bool IsNullable(Mono.Debugger.Soft.TypeMirror type)
    {
      // GetUnderlyingNullableType relies on this check, because it reads the first generic
      // argument without testing it.
      return TypeMirrorUtil.GetTypeDefinitionFqn(type) == Nullable;
    }

    public override Mono.Debugger.Soft.TypeMirror GetUnderlyingNullableType(Mono.Debugger.Soft.TypeMirror type)
    {
      // Expects a type for which IsNullable holds.
      return type.GetGenericArguments()[0];
    }

    /// <summary>
    /// Anything that is not primitive, not an enum and not a value type is reported as a reference
    /// type.
    /// </summary>
    public override bool IsReferenceType(Mono.Debugger.Soft.TypeMirror type)
    {
      if (type.IsPrimitive)
        return false;
      if (type.IsEnum)
        return false;
      if (type.IsValueType)
        return false;

      return true;
    }

    /// <summary>
    /// Searches the generic definition's type parameters linearly with the full comparer and
    /// returns the position of the match, or -1 if there is none.
    /// </summary>
    private int GetMethodTypeParameterIndexImpl(Mono.Debugger.Soft.TypeMirror type, Mono.Debugger.Soft.MethodMirror method)
    {
      var methodDefinition = method.GetGenericMethodDefinition();
      for (var index = 0; index < methodDefinition.GetGenericArguments().Length; index++)
      {
        var typeParam = methodDefinition.GetGenericArguments()[index];
        if (TypeMirrorUtil.EqualityComparer.Equals(typeParam, type))
          return index;
      }

      return -1;
    }

    /// <summary>
    /// Throws instead of returning -1, so callers check IsMethodTypeParameter first. For example,
    /// for Bar&lt;A, B&gt;, B gives 1.
    /// </summary>
    public override uint GetMethodTypeParameterIndex(Mono.Debugger.Soft.TypeMirror type, Mono.Debugger.Soft.MethodMirror method)
    {
      var index = GetMethodTypeParameterIndexImpl(type, method);
      if (index < 0)
        throw new InvalidOperationException($"Type {type} is not a method type parameter");
      return (uint) index;
    }

    public override bool IsInterface(Mono.Debugger.Soft.TypeMirror type)
    {
      return type.IsInterface;
    }

    public override Mono.Debugger.Soft.TypeMirror GetBaseType(Mono.Debugger.Soft.TypeMirror type)
    {
      return type.BaseType;
    }

    public override ICollection<Mono.Debugger.Soft.TypeMirror> GetInterfaces(Mono.Debugger.Soft.TypeMirror type)
    {
      return type.GetInterfaces();
    }

    public override Mono.Debugger.Soft.TypeMirror[] GetTypeGenericParameters(Mono.Debugger.Soft.TypeMirror type)
    {
      // Goes through the generic definition, so this returns formal parameters, unlike
      // GetConstructedTypeArguments, which returns the actual arguments.
      return type.GetGenericTypeDefinition().GetGenericArguments();
    }

    public override bool IsCovariant(Mono.Debugger.Soft.TypeMirror genericArgument)
    {
      // Variance is never reported: every generic argument is treated as invariant in both
      // directions.
      return false;
    }

    public override bool IsContravariant(Mono.Debugger.Soft.TypeMirror genericArgument)
    {
      return false;
    }
  }

  /// <summary>
  /// Receives its property set through the constructor and passes it unchanged to the base overload
  /// resolution engine.
  /// </summary>
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftOverloadResolutionEngine : OverloadResolutionEngine<Mono.Debugger.Soft.TypeMirror, Mono.Debugger.Soft.MethodMirror, Mono.Debugger.Soft.ParameterInfoMirror, Mono.Debugger.Soft.TypeMirror>
  {
    public SoftOverloadResolutionEngine(IDebuggerEntityProperties<Mono.Debugger.Soft.TypeMirror, Mono.Debugger.Soft.MethodMirror, Mono.Debugger.Soft.ParameterInfoMirror, Mono.Debugger.Soft.TypeMirror> props)
      : base(props)
    {
    }
  }
}
