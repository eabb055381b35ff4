/*
 * Declares the contract that a debugger session offers its own parts, plus the calls into code
 * running inside the debuggee. The base interface gives a logger, a path translator and methods
 * that raise output, debug, target-event, notification and disabled-breakpoint events. The generic
 * interface binds a session to one back end's evaluation context, type and value types, and adds
 * the value adaptor and the debugging helper. The helper's methods take an evaluation context and
 * return debuggee-side values.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Client
{
  /// <summary>
  /// What the parts of a session call on it: output and notifications, error handling, the debuggee's time stamp.
  /// </summary>
  public interface IDebuggerSessionInternal : IDebuggerSession, IDebuggeeTimeStamp
  {
    [NotNull] ILogger Logger { get; }
    [NotNull] IFilePathTranslator FilePathTranslator { get; }

    /// <summary>The file name of the assembly with System.Linq in the debuggee's runtime.</summary>
    [NotNull] string SystemLinqFileName { get; }

    bool IsEvaluating { get; }

    /// <summary>Passes the exception to the session's handler; logs it where there is none or it declines it.</summary>
    void HandleException([NotNull] Exception exception);

    void OnDebuggerOutput(bool isStderr, [NotNull] string text);
    void OnTargetDebug(int level, [NotNull] string category, [NotNull] string message);
    void OnTargetEvent([NotNull] TargetEventArgs args);
    void RaiseTargetNotificationSent([NotNull] string message, NotificationType type, NotificationSubject subject);
    void RaiseDisabledBreakpointHitEvent([NotNull] BreakEvent breakEvent);
  }

  /// <summary>
  /// TType and TValue are class-constrained, so an implementation may use null for "no type" or "no
  /// value".
  /// </summary>
  public interface IDebuggerSessionInternal<TContext, TType, TValue> : IDebuggerSessionInternal
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    [NotNull] IObjectValueAdaptor<TContext, TType, TValue> Adapter { get; }
    [NotNull] IDebuggingHelper<TContext, TType, TValue> DebuggingHelper { get; }
  }

  /// <summary>
  /// Calls into the helper assembly that the debugger loads into the debuggee (type objects, reflection handles,
  /// delegates, extra assemblies).
  /// </summary>
  public interface IDebuggingHelper<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    void RemoveAppDomain(ulong id);
    string GetMscorlibLocation([NotNull] TContext context);
    /// <summary>
    /// Gives a set of names, so each name appears at most once.
    /// </summary>
    [NotNull] System.Collections.Generic.HashSet<string> GetNamespacesFromMsCorLib([NotNull] TContext ctx);
    [NotNull] System.Collections.Generic.HashSet<string> GetAllPossibleExtensionsContainerNames([NotNull] TContext ctx);
    TValue GetTargetType([NotNull] TContext ctx, [NotNull] string assemblyName);
    /// <summary>
    /// Takes the assembly's raw bytes and returns a debuggee value that stands for the loaded
    /// assembly.
    /// </summary>
    TValue LoadAssembly([NotNull] TContext ctx, [NotNull] byte[] assemblyBlob);
    /// <summary>
    /// Resolves a type described by metadata; the overload after it finds the type by assembly name
    /// and full type name.
    /// </summary>
    TValue GetTypeObject([NotNull] TContext ctx, [NotNull] JetBrains.Metadata.Reader.API.IMetadataType type);
    TValue GetTypeObject([NotNull] TContext ctx, [NotNull] string assemblyName, [NotNull] string typeFqn);

    /// <summary>
    /// The substitution maps generic parameters to concrete metadata types, so a field of an open
    /// generic type can be resolved in a closed one.
    /// </summary>
    TValue GetFieldInfo([NotNull] TContext ctx, [NotNull] JetBrains.Metadata.Reader.API.FieldSpecification field, [CanBeNull] JetBrains.Metadata.Reader.API.IMetadataType genericType,
      System.Collections.Generic.IDictionary<JetBrains.Metadata.Reader.API.IMetadataGenericArgument, JetBrains.Metadata.Reader.API.IMetadataType> substitution);

    /// <summary>
    /// Resolves a method the same way as a field: generic parameters are replaced through the
    /// substitution map.
    /// </summary>
    TValue GetMethodInfo([NotNull] TContext ctx, [NotNull] JetBrains.Metadata.Reader.API.MethodInstantiation method, [CanBeNull] JetBrains.Metadata.Reader.API.IMetadataType genericType,
      [NotNull] System.Collections.Generic.IDictionary<JetBrains.Metadata.Reader.API.IMetadataGenericArgument, JetBrains.Metadata.Reader.API.IMetadataType> substitution);

    TValue CreateDelegateForMethod([NotNull] TContext ctx, [NotNull] JetBrains.Metadata.Reader.API.MethodInstantiation method,
      [NotNull] JetBrains.Metadata.Reader.API.IMetadataClassType delegateType,
      System.Collections.Generic.IDictionary<JetBrains.Metadata.Reader.API.IMetadataGenericArgument, JetBrains.Metadata.Reader.API.IMetadataType> substitution,
      [NotNull] TValue targetObjectCanBeNull);

    /// <summary>
    /// Returns the helper object that lambda compilation uses during expression evaluation in this
    /// context.
    /// </summary>
    Evaluation.TreeVisitor.LambdaCompilation.LambdaHelperInstance<TContext, TType, TValue> CreateLambdaHelperInstance([NotNull] TContext ctx);
  }
}
