/*
 * Defines the central adapter through which evaluation reaches a debuggee, generic over the
 * context, type and value representations. It exposes collaborating services: session, metadata
 * adapter, invocator, method resolver, logger and value presenter. Its operations cover type
 * queries and naming, value classification and conversion, and creation of values, arrays and
 * assemblies. It also looks up members and frame variables as value references, builds ObjectValue
 * results, and runs operations with a timeout or under a cancellation token. Cancelling async
 * operations comes from IEvaluationController.
 */
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Util;

using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Evaluation.Presentation;
using Mono.Debugging.Evaluation.RuntimeInvocation;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using Mono.Debugging.Client.Events;

namespace Mono.Debugging.Evaluation
{
    public interface IObjectValueAdaptor<TContext, TType, TValue> : IEvaluationController where TContext : EvaluationContext where TType : class where TValue : class
    {
        /// <summary>
        /// Empty arrays of the type and value representations, for calls that need no type
        /// arguments or values.
        /// </summary>
        TType[] EmptyTypeArray { get; }
        
        TValue[] EmptyValueArray { get; }
        
        IDebuggerSessionInternal<TContext, TType, TValue> Session { get; }
        
        IMetadataObjectAdapter<TContext, TType, TValue> MetadataObjectAdapter { get; }
        
        IRuntimeInvocator<TContext, TType, TValue> Invocator { get; }

        IDebuggerMethodResolver<TContext, TType> MethodResolver { get; }
        
        [NotNull]
        ILogger Logger { get; }

        /// <summary>
        /// Get the instance that formats values for various language features
        /// </summary>
        IValuePresenter<TContext, TType, TValue> ValuePresenter { get; }

        /// <summary>
        /// Same event shape as IAsyncOperationManager.BusyStateChanged.
        /// </summary>
        event EventHandler<BusyStateEventArgs> BusyStateChanged;

        /// <summary>
        /// Wraps a raw value into a presentation object, together with its source, its path and the
        /// flags that apply.
        /// </summary>
        ObjectValue CreateObjectValue (TContext ctx, IObjectValueSource<TContext> source, ObjectPath path, TValue obj, ObjectValueFlags flags);
        
        /// <summary>
        /// Four overloads give display type names: from a name string with a full-qualification
        /// flag, from a type with that flag, or with only a context and either a name or a type.
        /// </summary>
        string GetDisplayTypeName (string typeName, bool showFullyQualifiedTypeName);
        
        string GetDisplayTypeName(TContext ctx, TType type, bool showFullyQualifiedTypeNames);
        
        string GetDisplayTypeName (TContext ctx, string typeName);
        
        string GetDisplayTypeName (TContext ctx, TType type);
        
        /// <summary>
        /// Adaptors giving element access to an array value and substring access to a string value.
        /// </summary>
        ICollectionAdaptor<TType, TValue> CreateArrayAdaptor (TContext ctx, TValue arr);
        
        IStringAdaptor CreateStringAdaptor (TContext ctx, TValue str);
        
        /// <summary>
        /// Classification predicates over a debuggee value; each takes the context needed to
        /// inspect it.
        /// </summary>
        bool IsNull (TContext ctx, TValue val);
        
        bool IsPrimitive (TContext ctx, TValue val);
        
        bool IsPointer (TContext ctx, TValue val);
        
        bool IsString (TContext ctx, TValue val);
        
        bool IsArray (TContext ctx, TValue val);
        
        bool IsEnum (TContext ctx, TValue val);
        
        /// <summary>
        /// IsValueType has two overloads: one by type without a context, one by value with a
        /// context.
        /// </summary>
        bool IsValueType (TType type);
        
        bool IsValueType(TContext context, TValue value);

        bool IsClass (TContext ctx, TType type);
        
        TValue TryCast (TContext ctx, TValue val, TType toType);
        
        int[] GetArrayDimensions (TContext ctx, TValue val);
        
        TType GetValueType (TContext ctx, TValue val);
        
        string GetTypeName (TContext ctx, TType type);
        
        TType[] GetTypeArgs (TContext ctx, TType type);
        
        /// <summary>
        /// Compare with the overload further down that takes includeObjectClass; this two-argument
        /// form offers no such choice.
        /// </summary>
        TType GetBaseType (TContext ctx, TType type);
        
        bool IsGenericType (TContext ctx, TType type);
        
        /// <summary>
        /// Nullable support: test whether a type is nullable, test whether an instance holds a
        /// value, and get a reference to the wrapped value.
        /// </summary>
        bool IsNullableType (TContext ctx, TType type);
        
        bool NullableHasValue (TContext ctx, TType type, TValue obj);
        
        ValueReference<TContext, TType, TValue> NullableGetValue (TContext ctx, TType type, TValue obj);
        
        /// <summary>
        /// Enum inspection: whether a type is a flags enum, and its members.
        /// </summary>
        bool IsFlagsEnumType (TContext ctx, TType type);
        
        IEnumerable<EnumMember> GetEnumMembers (TContext ctx, TType type);
        
        TType GetBaseType (TContext ctx, TType type, bool includeObjectClass);
        
        bool IsClassInstance (TContext ctx, TValue val);
        
        bool IsExternalType (TContext ctx, TType type);
        
        /// <summary>
        /// Type lookup by name, optionally with generic type arguments.
        /// </summary>
        TType GetType (TContext ctx, string name);
        
        TType GetType (TContext ctx, string name, TType[] typeArgs);

        string GetValueTypeName(TContext ctx, TValue val);
        
        TValue CreateTypeObject (TContext ctx, TType type);
        
        /// <summary>
        /// Load checks by name or by type. The name form of ForceLoadType returns the type, while
        /// the type form returns a bool.
        /// </summary>
        bool IsTypeLoaded (TContext ctx, string typeName);
        
        bool IsTypeLoaded (TContext ctx, TType type);
        
        TType ForceLoadType (TContext ctx, string typeName);
        
        bool ForceLoadType (TContext ctx, TType type);
        
        /// <summary>
        /// Value creation: from a local object, from a type plus argument values, or as a null of a
        /// given type.
        /// </summary>
        TValue CreateValue (TContext ctx, object value);
        
        TValue CreateValue (TContext ctx, TType type, params TValue[] args);
        
        TValue CreateNullValue (TContext ctx, TType type);
        
        TValue GetBaseValue (TContext ctx, TValue val);
        
        /// <summary>
        /// Reports the child namespaces and child type names of a namespace through out parameters.
        /// </summary>
        void GetNamespaceContents (TContext ctx, string namspace, out string[] childNamespaces, out string[] childTypes);
        
        /// <summary>
        /// Paged child listing through firstItemIndex and count. The longer overload also takes the
        /// type and a dereferenceProxy flag, in the same shape as
        /// IObjectValueChildrenProvider.GetChildren.
        /// </summary>
        ObjectValue[] GetObjectValueChildren (TContext ctx, IDebuggerValueOwner<TValue> objectSource, TValue obj, int firstItemIndex, int count);
        
        ObjectValue[] GetObjectValueChildren (TContext ctx, IDebuggerValueOwner<TValue> objectSource, TType type, TValue obj, int firstItemIndex, int count, bool dereferenceProxy);
        
        ObjectValue[] GetExpressionValuesAsync (TContext ctx, string[] expressions);
        
        /// <summary>
        /// Indexer access, with or without an explicit type, that yields a reference rather than a
        /// value.
        /// </summary>
        ValueReference<TContext, TType, TValue> GetIndexerReference (TContext ctx, TValue target, TValue[] indices);
        
        ValueReference<TContext, TType, TValue> GetIndexerReference (TContext ctx, TValue target, TType type, TValue[] indices);
        
        /// <summary>
        /// Frame variable lookups returning value references: one local or parameter by name, all
        /// locals or all parameters, this (nullable) and the current exception.
        /// </summary>
        ValueReference<TContext, TType, TValue> GetLocalVariable (TContext ctx, string name);
        
        ValueReference<TContext, TType, TValue> GetParameter (TContext ctx, string name);
        
        IEnumerable<ValueReference<TContext, TType, TValue>> GetLocalVariables (TContext ctx);
        
        [CanBeNull]
        ValueReference<TContext, TType, TValue> GetThisReference (TContext ctx);
        
        IEnumerable<ValueReference<TContext, TType, TValue>> GetParameters (TContext ctx);
        
        ValueReference<TContext, TType, TValue> GetCurrentException (TContext ctx);
        
        TType GetEnclosingType (TContext ctx);
        
        CompletionData GetExpressionCompletionData (TContext ctx, string expr);
        
        /// <summary>
        /// Member enumeration and lookup on an object, either with the type given explicitly or
        /// without it.
        /// </summary>
        IEnumerable<ValueReference<TContext, TType, TValue>> GetMembers (TContext ctx, IDebuggerHierarchicalObject objectSource, TType type, TValue co);
        
        ValueReference<TContext, TType, TValue> GetMember (TContext ctx, IDebuggerHierarchicalObject objectSource, TValue co, string name);
        
        ValueReference<TContext, TType, TValue> GetMember (TContext ctx, IDebuggerHierarchicalObject objectSource, TType type, TValue co, string name);
        
        bool HasMembers(TContext ctx, TType type, TValue co, BindingFlags bindingFlags);
        
        /// <summary>
        /// When no flags are passed, HasMember searches public and non-public, instance and static
        /// members.
        /// </summary>
        bool HasMember (TContext ctx, TType type, string memberName, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
        
        /// <summary>
        /// Type navigation: nested types, implemented interfaces and the parent type.
        /// </summary>
        IEnumerable<TType> GetNestedTypes (TContext ctx, TType type);
        
        IEnumerable<TType> GetImplementedInterfaces (TContext ctx, TType type);
        
        TType GetParentType (TContext ctx, TType type);
        
        TValue CreateArray (TContext ctx, TType type, TValue[] values);
        
        /// <summary>
        /// Conversions out of the debuggee: a raw value wrapper, a local object, or a nullable
        /// decimal.
        /// </summary>
        IRawValue<TValue> ToRawValue (TContext ctx, IDebuggerHierarchicalObject source, TValue obj);
        
        object TargetObjectToObject(TContext ctx, TValue obj);
        
        decimal? ObjectToDecimal (TContext ctx, TValue obj);

        /// <summary>
        /// Convert, TryConvert and Cast share one signature, taking the value first and the target
        /// type last.
        /// </summary>
        TValue Convert (TContext ctx, TValue obj, TType targetType);

        TValue TryConvert (TContext ctx, TValue obj, TType targetType);
        
        TValue Cast (TContext ctx, TValue obj, TType targetType);

        string CallToString(TContext ctx, TValue obj);

        TValue GetProxyObject(TContext ctx, TValue obj);

        /// <summary>
        /// Pointer support: the underlying value, the size of a type, the raw address as a long,
        /// and reading a typed value at an address.
        /// </summary>
        TValue GetPointerUnderlyingValue (TContext ctx, TValue obj);

        uint GetSizeOfType (TContext ctx, TType valueType);

        long GetPointerAddress(TContext ctx, TValue pointer);

        TValue GetValueAtAddress (TContext ctx, TType valueType, long address);

        /// <summary>
        /// Display data for a type, and evaluation of a display string expression against a value.
        /// </summary>
        TypeDisplayData GetTypeDisplayData (TContext ctx, TType type);

        string EvaluateDisplayString (TContext ctx, TValue obj, string expr);

        /// <summary>
        /// Same signature as IAsyncOperationManager.Invoke: runs an operation with a timeout and
        /// returns an OperationResult.
        /// </summary>
        OperationResult<TValue> InvokeSync (AsyncOperationBase<TValue> operation, int timeout);
        
        /// <summary>
        /// Builds an ObjectValue from a name, flags and an evaluator delegate that supplies its
        /// content.
        /// </summary>
        ObjectValue CreateObjectValueAsync (string name, ObjectValueFlags flags, Func<ObjectValue> evaluator);
        
        /// <remarks>
        /// Implementations for this method should avoid taking process control lock
        /// whenever posible.
        /// </remarks>
        ObjectValue GetExpressionValue(TContext ctx, string exp);
        
        /// <summary>
        /// Sorted member enumeration, with an optional BindingFlags filter in the second overload.
        /// </summary>
        IEnumerable<ValueReference<TContext, TType, TValue>> GetMembersSorted(TContext ctx, IDebuggerHierarchicalObject objectSource, TType type, TValue co);
        
        IEnumerable<ValueReference<TContext, TType, TValue>> GetMembersSorted(TContext ctx, IDebuggerHierarchicalObject objectSource, TType type, TValue co, BindingFlags bindingFlags);

        /// <summary>
        /// Runs an action or function with a CancellationToken supplied by the adaptor; the generic
        /// form returns the function's result.
        /// </summary>
        void PerformWithCancellationToken(Action<CancellationToken> action);
        
        T PerformWithCancellationToken<T>(Func<CancellationToken, T> func);

        /// <summary>
        /// Inputs for Roslyn compilation. The first gives extension method namespaces; the second
        /// gives metadata references, annotated as a non-null sequence with non-null items.
        /// </summary>
        string[] GetImportedExtensionMethodNamespaces(TContext ctx);

        [NotNull]
        [ItemNotNull]
        IEnumerable<MetadataReferenceForRoslyn> GetMetadataReferencesForRoslyn(TContext ctx);
        
        /// <summary>
        /// CreateByteArray and SetByteArray move local byte arrays into the debuggee.
        /// </summary>
        TValue CreateByteArray(TContext ctx, byte[] values);
        
        /// <summary>
        /// Assembly loading, by location or from raw bytes.
        /// </summary>
        TValue LoadAssemblyFrom(TContext ctx, string location);
        
        TValue LoadAssembly(TContext ctx, byte[] assembly);

        /// <summary>
        /// Takes a plain EvaluationContext rather than TContext, unlike the members around it.
        /// </summary>
        bool IsPublicType(EvaluationContext ctx, TType type);

        void SetByteArray(TContext ctx, TValue array, byte[] values);

        bool IsInManagedFrame(TContext context);
    }
}
