/*
 * Implements C# overload resolution for a call by name over the back end's candidate methods. For
 * each candidate it fixes the method type arguments, either as given or inferred per argument. It
 * then maps arguments to parameter types, trying the normal form first and the params-expanded
 * form second, and keeps the candidates that apply. The winner must be better than every other
 * applicable candidate under per-argument conversion ranking and C#'s tie-breakers. All type facts
 * come from Props, so the engine holds no state between calls.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Mono.Debugging.Evaluation.OverloadResolution
{
  /// <summary>
  /// C#'s overload resolution over the candidates a call by name has: the method type arguments are given or
  /// inferred from the arguments, the applicable candidates (in normal form, or expanded for a params array) are
  /// kept, and the one better than all others wins. A null argument type stands for the null literal.
  /// </summary>
  public abstract class OverloadResolutionEngine<TType, TMethod, TParameter, TGenericParameter> : IOverloadResolutionEngine<TType, TMethod>
    where TType : class
  {
    protected OverloadResolutionEngine([NotNull] IDebuggerEntityProperties<TType, TMethod, TParameter, TGenericParameter> props)
    {
      Props = props;
    }

    [NotNull] protected IDebuggerEntityProperties<TType, TMethod, TParameter, TGenericParameter> Props { get; }

    public ResolutionResult<TType, TMethod> Resolve(ResolutionMethodInfo<TType, TMethod>[] candidates, TType[] typeArgs,
      ResolutionArgumentInfo<TType>[] argumentTypes)
    {
      // A null typeArgs is treated as "no explicit type arguments", which lets generic candidates
      // fall through to inference.
      typeArgs = typeArgs ?? new TType[0];
      var applicable = new List<Applicable>();
      foreach (var candidate in candidates)
      {
        var methodTypeArgs = GetMethodTypeArguments(candidate, typeArgs, argumentTypes);
        if (methodTypeArgs == null)
          continue;
        // The normal form is tried first, and the expanded form only when it fails, so Expanded is
        // true only for candidates that apply solely through their params array.
        var parameterTypes = GetParameterTypes(candidate, methodTypeArgs, argumentTypes, false);
        var expanded = false;
        if (parameterTypes == null)
        {
          parameterTypes = GetParameterTypes(candidate, methodTypeArgs, argumentTypes, true);
          expanded = true;
        }
        if (parameterTypes != null)
          applicable.Add(new Applicable(candidate, methodTypeArgs, parameterTypes, expanded));
      }

      if (applicable.Count == 0)
        return ResolutionResult<TType, TMethod>.NoApplicableMethods();

      // A candidate wins only if it is better than every other applicable candidate; a single
      // applicable candidate wins trivially. If no candidate beats all the others, or more than
      // one does, the result is Ambiguous listing every applicable candidate. For example, M(int)
      // and M(long) called with an int: M(int) matches exactly and is the sole best.
      var best = applicable.Where(x => applicable.All(other => ReferenceEquals(x, other) || IsBetter(x, other, argumentTypes))).ToList();
      if (best.Count != 1)
        return ResolutionResult<TType, TMethod>.Ambiguous(applicable.Select(x => x.Candidate).ToList());
      return ResolutionResult<TType, TMethod>.Success(best[0].Candidate, best[0].MethodTypeArguments, best[0].Expanded);
    }

    /// <summary>The method's type arguments: those given, else inferred; null where the candidate can't take them.</summary>
    [CanBeNull]
    private TType[] GetMethodTypeArguments(ResolutionMethodInfo<TType, TMethod> candidate, TType[] typeArgs, ResolutionArgumentInfo<TType>[] arguments)
    {
      var method = candidate.Method;
      if (!Props.IsGenericMethod(method))
        return typeArgs.Length == 0 ? new TType[0] : null;
      var count = Props.GetMethodGenericParameters(method).Length;
      if (typeArgs.Length > 0)
        return typeArgs.Length == count ? typeArgs : null;

      var inferred = new TType[count];
      var parameters = Props.GetParameters(method);
      // Inference pairs parameters and arguments by position. Null-literal arguments carry no type
      // to infer from, and named arguments are not matched by position here, so both are skipped.
      for (var i = 0; i < parameters.Length && i < arguments.Length; i++)
      {
        if (arguments[i].Type == null || arguments[i].Name != null)
          continue;
        var formal = Props.SubstituteClassTypeParameters(candidate, Props.GetOpenParameterType(method, i));
        // A lone non-array argument to a trailing params array infers from the element type. For
        // example, M<T>(params T[] xs) called with an int binds T to int.
        if (Props.IsParams(parameters[i]) && i == parameters.Length - 1 && !Props.IsArrayType(arguments[i].Type) && Props.IsArrayType(formal))
          formal = Props.GetArrayElementType(formal);
        if (!Infer(formal, arguments[i].Type, method, inferred))
          return null;
      }
      // Any type parameter left unbound, such as one used only in the return type, makes the
      // candidate unusable without explicit type arguments.
      return inferred.Any(x => x == null) ? null : inferred;
    }

    /// <summary>Binds the method's type parameters met in the formal type to the parts of the argument type.</summary>
    private bool Infer(TType formal, TType actual, TMethod method, TType[] inferred)
    {
      if (Props.IsByRefType(formal))
        formal = Props.GetByRefElementType(formal);
      if (Props.IsByRefType(actual))
        actual = Props.GetByRefElementType(actual);

      // The first argument to reach a type parameter binds it, and later ones must equal or
      // implicitly convert to that binding. For M<T>(T a, T b) called with (int, short), T becomes
      // int and short converts. Called with (short, int), T becomes short and int does not
      // convert, so inference fails.
      if (Props.IsTypeParameter(formal) && Props.IsMethodTypeParameter(formal, method))
      {
        var index = Props.GetMethodTypeParameterIndex(formal, method);
        if (inferred[index] == null)
          inferred[index] = actual;
        return Props.Equals(inferred[index], actual) || Props.IsImplicitlyConvertibleTo(actual, inferred[index]);
      }
      if (Props.IsArrayType(formal))
        return !Props.IsArrayType(actual) || Infer(Props.GetArrayElementType(formal), Props.GetArrayElementType(actual), method, inferred);
      if (Props.IsConstructedType(formal))
      {
        // For a constructed formal such as IEnumerable<T>, the actual's hierarchy is searched for
        // an instantiation of the same definition, and its type arguments are matched pairwise.
        // When none is found, inference does not fail here.
        var match = FindConstructedBase(actual, formal);
        if (match == null)
          return true;
        var formalArguments = Props.GetConstructedTypeArguments(formal);
        var actualArguments = Props.GetConstructedTypeArguments(match);
        for (var i = 0; i < formalArguments.Length && i < actualArguments.Length; i++)
        {
          if (!Infer(formalArguments[i], actualArguments[i], method, inferred))
            return false;
        }
      }
      return true;
    }

    /// <summary>The type, a base type or an interface of it that is an instantiation of the formal type's definition.</summary>
    [CanBeNull]
    private TType FindConstructedBase(TType type, TType formal)
    {
      // This is a breadth-first walk, so the type itself is checked before its base types and
      // interfaces. The visited set stops interfaces reached through several paths from being
      // checked twice, and the null base type at the top of the hierarchy is skipped.
      var seen = Props.NewTypeSet();
      var queue = new Queue<TType>();
      queue.Enqueue(type);
      while (queue.Count > 0)
      {
        var current = queue.Dequeue();
        if (current == null || !seen.Add(current))
          continue;
        if (Props.IsConstructedType(current) && Props.TypeDefinitionEquals(current, formal))
          return current;
        queue.Enqueue(Props.GetBaseType(current));
        foreach (var @interface in Props.GetInterfaces(current))
          queue.Enqueue(@interface);
      }
      return null;
    }

    /// <summary>
    /// The parameter type each argument goes to, in the normal or the expanded (params) form; null where the candidate
    /// is not applicable in that form.
    /// </summary>
    [CanBeNull]
    private TType[] GetParameterTypes(ResolutionMethodInfo<TType, TMethod> candidate, TType[] methodTypeArgs, ResolutionArgumentInfo<TType>[] arguments, bool expanded)
    {
      var method = candidate.Method;
      var parameters = Props.GetParameters(method);
      if (expanded && (parameters.Length == 0 || !Props.IsParams(parameters[parameters.Length - 1])))
        return null;

      // Parameter types are fully substituted with the candidate's class and method type
      // arguments, so they are concrete for the conversion checks below.
      var parameterTypes = parameters.Select((x, i) => Props.SubstituteAllTypeParameters(candidate, Props.GetOpenParameterType(method, i), methodTypeArgs)).ToArray();
      var fixedCount = expanded ? parameters.Length - 1 : parameters.Length;
      // The result is indexed by argument rather than by parameter, which is the order IsBetter
      // compares in.
      var result = new TType[arguments.Length];
      var used = new bool[parameters.Length];
      for (var i = 0; i < arguments.Length; i++)
      {
        var argument = arguments[i];
        int index;
        if (argument.Name != null)
        {
          // A named argument must name a fixed parameter. In the expanded form the params
          // parameter cannot be named, because fixedCount excludes it.
          index = System.Array.FindIndex(parameters, x => Props.GetParameterName(x) == argument.Name);
          if (index < 0 || index >= fixedCount)
            return null;
        }
        else
        {
          // Positional arguments past the fixed parameters go to the params array in the expanded
          // form, and make the normal form fail. For example, M(int a, params string[] rest)
          // called with (1, "x", "y") fails normally; expanded, it yields [int, string, string].
          index = i < fixedCount ? i : expanded ? parameters.Length - 1 : -1;
          if (index < 0)
            return null;
        }
        used[index] = true;
        var parameterType = expanded && index == parameters.Length - 1 ? Props.GetArrayElementType(parameterTypes[index]) : parameterTypes[index];
        if (!IsConvertible(argument, parameterType))
          return null;
        result[i] = parameterType;
      }

      // Every fixed parameter left without an argument must be optional. The params parameter in
      // the expanded form may receive no arguments at all.
      for (var i = 0; i < fixedCount; i++)
      {
        if (!used[i] && !Props.IsOptional(parameters[i]))
          return null;
      }
      return result;
    }

    private bool IsConvertible(ResolutionArgumentInfo<TType> argument, TType parameterType)
    {
      // Ref-ness must match on both sides, and a by-ref argument needs the same element type
      // exactly, with no conversion.
      if (Props.IsByRefType(parameterType) != argument.IsByRef)
        return false;
      if (argument.IsByRef)
        return argument.Type != null && Props.Equals(Props.IsByRefType(argument.Type) ? Props.GetByRefElementType(argument.Type) : argument.Type,
          Props.GetByRefElementType(parameterType));
      // A null literal fits reference types, nullable types, type parameters and pointers, but not
      // plain value types.
      if (argument.Type == null)
        return Props.IsReferenceType(parameterType) || Props.IsNullable(parameterType) || Props.IsTypeParameter(parameterType) || Props.IsPointerType(parameterType);
      // A parameter type that is still a type parameter accepts any argument type.
      return Props.IsTypeParameter(parameterType) || Props.Equals(argument.Type, parameterType) || Props.IsImplicitlyConvertibleTo(argument.Type, parameterType);
    }

    /// <summary>Whether the first candidate is better than the second for the arguments (C#'s better function member).</summary>
    private bool IsBetter(Applicable first, Applicable second, ResolutionArgumentInfo<TType>[] arguments)
    {
      var anyBetter = false;
      // If any argument converts better to the second candidate, the first is not better. It is
      // better when at least one argument converts better to it and none worse.
      for (var i = 0; i < arguments.Length; i++)
      {
        var firstType = first.ParameterTypes[i];
        var secondType = second.ParameterTypes[i];
        if (Props.Equals(firstType, secondType))
          continue;
        if (IsBetterConversion(arguments[i].Type, firstType, secondType))
          anyBetter = true;
        else if (IsBetterConversion(arguments[i].Type, secondType, firstType))
          return false;
      }
      if (anyBetter)
        return true;

      // The same parameter types: the tie-breaking rules.
      var firstGeneric = Props.IsGenericMethod(first.Candidate.Method);
      var secondGeneric = Props.IsGenericMethod(second.Candidate.Method);
      // Ties are settled in order: non-generic over generic, normal form over expanded, fewer
      // declared parameters, then the method declared in the derived type. When no rule decides,
      // neither candidate beats the other, so Resolve reports ambiguity.
      if (firstGeneric != secondGeneric)
        return !firstGeneric;
      if (first.Expanded != second.Expanded)
        return !first.Expanded;
      var firstCount = Props.GetParameters(first.Candidate.Method).Length;
      var secondCount = Props.GetParameters(second.Candidate.Method).Length;
      if (firstCount != secondCount)
        return firstCount < secondCount;
      // Hidden or overridden by a method of a derived type.
      var firstOwner = Props.GetDeclaringType(first.Candidate.Method);
      var secondOwner = Props.GetDeclaringType(second.Candidate.Method);
      return !Props.Equals(firstOwner, secondOwner) && Props.IsImplicitlyConvertibleTo(firstOwner, secondOwner);
    }

    /// <summary>The conversion of the argument's type to the first type is better than to the second.</summary>
    private bool IsBetterConversion([CanBeNull] TType argumentType, TType first, TType second)
    {
      // An exact match with the argument's type wins outright. A null-literal argument has no
      // type, so it goes straight to the conversion comparison.
      if (argumentType != null)
      {
        if (Props.Equals(argumentType, first))
          return true;
        if (Props.Equals(argumentType, second))
          return false;
      }
      // The more specific type wins, meaning the one that converts to the other but not back. For
      // example, a null literal with string against object prefers string.
      var firstToSecond = Props.IsImplicitlyConvertibleTo(first, second);
      var secondToFirst = Props.IsImplicitlyConvertibleTo(second, first);
      if (firstToSecond && !secondToFirst)
        return true;
      if (secondToFirst && !firstToSecond)
        return false;
      // A signed integer type is better than the unsigned one of its size or smaller.
      return Props.IsSByte(first) && (Props.IsByte(second) || Props.IsUShort(second) || Props.IsUInt(second) || Props.IsULong(second))
             || Props.IsShort(first) && (Props.IsUShort(second) || Props.IsUInt(second) || Props.IsULong(second))
             || Props.IsInt(first) && (Props.IsUInt(second) || Props.IsULong(second))
             || Props.IsLong(first) && Props.IsULong(second);
    }

    /// <summary>
    /// This holds one applicable candidate with the type arguments it was resolved with, its
    /// per-argument parameter types, and whether it applied only in expanded form.
    /// </summary>
    private sealed class Applicable
    {
      public Applicable(ResolutionMethodInfo<TType, TMethod> candidate, TType[] methodTypeArguments, TType[] parameterTypes, bool expanded)
      {
        Candidate = candidate;
        MethodTypeArguments = methodTypeArguments;
        ParameterTypes = parameterTypes;
        Expanded = expanded;
      }

      public ResolutionMethodInfo<TType, TMethod> Candidate { get; }
      public TType[] MethodTypeArguments { get; }
      public TType[] ParameterTypes { get; }
      public bool Expanded { get; }
    }
  }
}
