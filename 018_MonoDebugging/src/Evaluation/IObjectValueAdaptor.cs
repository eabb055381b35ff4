/*
 * Declares the generic contract that evaluation code uses to inspect, build and convert values in
 * the debuggee. It is parameterized by a context derived from EvaluationContext, a debugger type
 * and a debugger value. Collaborating services are exposed as properties: session, metadata
 * adapter, invocator, method resolver, presenter and evaluators. Nearly every method takes the
 * context first, so one context threads through type queries, value creation, member lookup,
 * conversion, memory access and invocation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Evaluation.Presentation;
using Mono.Debugging.Evaluation.RuntimeInvocation;

namespace Mono.Debugging.Evaluation
{
  /// <summary>
  /// TContext must derive from EvaluationContext, and TType and TValue must both be reference
  /// types, so null is a legal type or value anywhere below.
  /// </summary>
  public interface IObjectValueAdaptor<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TValue : class
    where TType : class
  {
    TType[] EmptyTypeArray { get; }
    TValue[] EmptyValueArray { get; }
    IDebuggerSessionInternal<TContext, TType, TValue> Session { get; }
    IMetadataObjectAdapter<TContext, TType, TValue> MetadataObjectAdapter { get; }
    IRuntimeInvocator<TContext, TType, TValue> Invocator { get; }
    IDebuggerMethodResolver<TContext, TType> MethodResolver { get; }
    /// <summary>
    /// Annotated NotNull, so callers can log without a null check.
    /// </summary>
    [NotNull]
    ILogger Logger { get; }
    IValuePresenter<TContext, TType, TValue> ValuePresenter { get; }
    IExpressionEvaluators<TContext, TType, TValue> Evaluators { get; }

    PrioritizedMembersManager PrioritizedMembersManager { get; }

    event EventHandler<BusyStateEventArgs> BusyStateChanged;

    ObjectValue CreateObjectValue(TContext ctx, IObjectValueSource<TContext> source, ObjectPath path, TValue obj,
      ObjectValueFlags flags);

    /// <summary>
    /// There are four overloads, taking either a raw type name or a debugger type, with or without
    /// a context; the forms with a bool let the caller choose fully qualified names.
    /// </summary>
    string GetDisplayTypeName(string typeName, bool showFullyQualifiedTypeName);
    string GetDisplayTypeName(TContext ctx, TType type, bool showFullyQualifiedTypeNames);
    string GetDisplayTypeName(TContext ctx, string typeName);
    string GetDisplayTypeName(TContext ctx, TType type);

    ICollectionAdaptor<TType, TValue> CreateArrayAdaptor(TContext ctx, TValue arr);
    IStringAdaptor CreateStringAdaptor(TContext ctx, TValue str);

    bool IsNull(TContext ctx, TValue val);
    bool IsPrimitive(TContext ctx, TValue val);
    bool IsPointer(TContext ctx, TValue val);
    bool IsString(TContext ctx, TValue val);
    bool IsArray(TContext ctx, TValue val);
    bool IsEnum(TContext ctx, TValue val);
    /// <summary>
    /// One overload judges a type alone; the other judges a live value within a context.
    /// </summary>
    bool IsValueType(TType type);
    bool IsValueType(TContext context, TValue value);
    bool IsClass(TContext ctx, TType type);

    TValue TryCast(TContext ctx, TValue val, TType toType);
    int[] GetArrayDimensions(TContext ctx, TValue val);
    TType GetValueType(TContext ctx, TValue val);
    string GetTypeName(TContext ctx, TType type);
    TType[] GetTypeArgs(TContext ctx, TType type);
    TType GetBaseType(TContext ctx, TType type);
    bool IsGenericType(TContext ctx, TType type);
    bool IsNullableType(TContext ctx, TType type);
    /// <summary>
    /// Both nullable helpers take the type and the instance; NullableGetValue returns a
    /// ValueReference rather than a bare TValue.
    /// </summary>
    bool NullableHasValue(TContext ctx, TType type, TValue obj);
    ValueReference<TContext, TType, TValue> NullableGetValue(TContext ctx, TType type, TValue obj);
    bool IsFlagsEnumType(TContext ctx, TType type);
    IEnumerable<EnumMember> GetEnumMembers(TContext ctx, TType type);

    /// <summary>
    /// This overload of GetBaseType adds a flag that decides whether the object class counts as a
    /// base type.
    /// </summary>
    TType GetBaseType(TContext ctx, TType type, bool includeObjectClass);
    bool IsClassInstance(TContext ctx, TValue val);
    bool IsExternalType(TContext ctx, TType type);
    TType GetType(TContext ctx, string name);
    TType GetType(TContext ctx, string name, TType[] typeArgs);

    string GetValueTypeName(TContext ctx, TValue val);
    TValue CreateTypeObject(TContext ctx, TType type);

    /// <summary>
    /// Loading queries come in name and type forms; ForceLoadType by name returns the loaded type,
    /// while the type form returns only a bool.
    /// </summary>
    bool IsTypeLoaded(TContext ctx, string typeName);
    bool IsTypeLoaded(TContext ctx, TType type);
    TType ForceLoadType(TContext ctx, string typeName);
    bool ForceLoadType(TContext ctx, TType type);

    TValue CreateValue(TContext ctx, object value);
    /// <summary>
    /// Builds a value of the given type from argument values passed as params; the overload above
    /// converts a host-side object instead.
    /// </summary>
    TValue CreateValue(TContext ctx, TType type, params TValue[] args);
    TValue CreateNullValue(TContext ctx, TType type);
    TValue GetBaseValue(TContext ctx, TValue val);

    /// <summary>
    /// Child namespaces and child types are returned through two separate out arrays.
    /// </summary>
    void GetNamespaceContents(TContext ctx, string namspace, out string[] childNamespaces, out string[] childTypes);
    /// <summary>
    /// Children are fetched as a page: firstItemIndex is where it starts and count is its size, so
    /// 100 and 50 ask for items 100 to 149. The overload below also takes an explicit type and a
    /// dereferenceProxy flag.
    /// </summary>
    ObjectValue[] GetObjectValueChildren(TContext ctx, IDebuggerValueOwner<TValue> objectSource, TValue obj,
      int firstItemIndex, int count);
    ObjectValue[] GetObjectValueChildren(TContext ctx, IDebuggerValueOwner<TValue> objectSource, TType type, TValue obj, int firstItemIndex, int count, bool dereferenceProxy);

    ObjectValue[] GetExpressionValuesAsync(TContext ctx, string[] expressions);
    ValueReference<TContext, TType, TValue> GetIndexerReference(TContext ctx, TValue target, TValue[] indices);
    ValueReference<TContext, TType, TValue> GetIndexerReference(TContext ctx, TValue target, TType type, TValue[] indices);
    ValueReference<TContext, TType, TValue> GetLocalVariable(TContext ctx, string name);
    ValueReference<TContext, TType, TValue> GetParameter(TContext ctx, string name);
    IEnumerable<ValueReference<TContext, TType, TValue>> GetLocalVariables(TContext ctx);
    /// <summary>
    /// May return null, so callers must check before using the this reference.
    /// </summary>
    [CanBeNull]
    ValueReference<TContext, TType, TValue> GetThisReference(TContext ctx);
    IEnumerable<ValueReference<TContext, TType, TValue>> GetParameters(TContext ctx);
    ValueReference<TContext, TType, TValue> GetCurrentException(TContext ctx);
    TType GetEnclosingType(TContext ctx);
    IEnumerable<ValueReference<TContext, TType, TValue>> GetMembers(TContext ctx,
      IDebuggerHierarchicalObject objectSource, TType type, TValue co);
    ValueReference<TContext, TType, TValue> GetMember(TContext ctx, IDebuggerHierarchicalObject objectSource, TValue co, string name);
    ValueReference<TContext, TType, TValue> GetMember(TContext ctx, IDebuggerHierarchicalObject objectSource, TType type, TValue co, string name);
    bool HasMembers(TContext ctx, TType type, TValue co, BindingFlags bindingFlags);
    /// <summary>
    /// When bindingFlags is omitted, the lookup spans public and non-public members, both static
    /// and instance.
    /// </summary>
    bool HasMember(TContext ctx, TType type, string memberName,
      BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static |
                                  BindingFlags.Instance);
    IEnumerable<TType> GetNestedTypes(TContext ctx, TType type);
    IEnumerable<TType> GetImplementedInterfaces(TContext ctx, TType type);
    TType GetParentType(TContext ctx, TType type);
    TValue CreateArray(TContext ctx, TType type, TValue[] values);

    IRawValue<TValue> ToRawValue(TContext ctx, IDebuggerHierarchicalObject source, TValue obj);

    object TargetObjectToObject(TContext ctx, TValue obj);
    decimal? ObjectToDecimal(TContext ctx, TValue obj);
    TValue Convert(TContext ctx, TValue obj, TType targetType);
    TValue TryConvert(TContext ctx, TValue obj, TType targetType);
    TValue Cast(TContext ctx, TValue obj, TType targetType);
    string CallToString(TContext ctx, TValue obj);
    TValue GetProxyObject(TContext ctx, TValue obj);
    TValue GetPointerUnderlyingValue(TContext ctx, TValue obj);
    /// <summary>
    /// These raw memory operations express addresses as long and type sizes as uint.
    /// </summary>
    uint GetSizeOfType(TContext ctx, TType valueType);
    long GetPointerAddress(TContext ctx, TValue pointer);
    TValue GetValueAtAddress(TContext ctx, TType valueType, long address);
    TypeDisplayData GetTypeDisplayData(TContext ctx, TType type);

    /// <summary>
    /// Runs the operation and waits for it, with timeout bounding the wait; the outcome comes back
    /// wrapped in OperationResult.
    /// </summary>
    OperationResult<TValue> InvokeSync(AsyncOperationBase<TValue> operation, int timeout);

    /// <summary>
    /// Takes a Func that produces the ObjectValue, rather than the value itself, together with its
    /// name and flags.
    /// </summary>
    ObjectValue CreateObjectValueAsync(string name, ObjectValueFlags flags, Func<ObjectValue> evaluator);

    ObjectValue GetExpressionValue(TContext ctx, string exp);
    IEnumerable<ValueReference<TContext, TType, TValue>> GetMembersSorted(TContext ctx, IDebuggerHierarchicalObject objectSource, TType type, TValue co);

    IEnumerable<ValueReference<TContext, TType, TValue>> GetMembersSorted(TContext ctx, IDebuggerHierarchicalObject objectSource, TType type, TValue co, BindingFlags bindingFlags);
    string[] GetImportedExtensionMethodNamespaces(TContext ctx);
    /// <summary>
    /// Annotated NotNull and ItemNotNull: neither the sequence nor any of its elements is null.
    /// </summary>
    [JetBrains.Annotations.NotNull, ItemNotNull]
    IEnumerable<MetadataReferenceForRoslyn> GetMetadataReferencesForRoslyn(TContext ctx);

    TValue CreateByteArray(TContext ctx, byte[] values);

    TValue LoadAssemblyFrom(TContext ctx, string location);
    TValue LoadAssembly(TContext ctx, byte[] assembly);
    /// <summary>
    /// Unlike its neighbours, this takes the base EvaluationContext rather than TContext.
    /// </summary>
    bool IsPublicType(EvaluationContext ctx, TType type);
    void SetByteArray(TContext ctx, TValue array, byte[] values);
    bool IsInManagedFrame(TContext context);

    /// <summary>
    /// Per its CanBeNull parameter, this accepts a null value.
    /// </summary>
    long GetValueId([CanBeNull] TValue value);
  }
}
