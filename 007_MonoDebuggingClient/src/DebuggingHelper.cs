/*
 * Loads a helper assembly into the debuggee and exposes its static methods as typed calls through
 * the adapter. The constructor must run in a fixed order: load the assembly bytes, look up the
 * helper type on the loaded assembly, resolve its type handle, then load System.Linq from
 * mscorlib's directory. Every debuggee call goes through MakeHelperCall. It turns custom
 * notifications off and swaps in a context that allows cross-thread dependencies and a ten-second
 * timeout. Helper methods that return lists send one '|'-separated string, which is split into a
 * set. Failures of those calls are logged and yield an empty set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;
using JetBrains.Platform.Debugger.Core.Utils;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugging.Backend;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.LambdaCompilation;
using Mono.Debugging.Evaluation.RuntimeInvocation;
using Mono.Debugging.Utils;

#pragma warning disable 1591

namespace Mono.Debugging.Client
{
  /// <summary>
  /// Allows to interoperate with DebuggingHelper.dll using IObjectValueAdaptor
  /// </summary>
  /// <typeparam name="TContext">Type of EvaluationContext</typeparam>
  public class DebuggingHelper<TContext, TType, TValue> : IDebuggingHelper<TContext, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    /// <summary>
    /// Timeout of 10,000 ms, applied to every helper call by HelperContext.
    /// </summary>
    private const int LongHelperTimeout = 10 * 1000;
    private ILogger Logger { get; }
    /// <summary>
    /// Separator used by helper methods that return a list as one string.
    /// </summary>
    private readonly char[] mySeparator = {'|'};
    /// <summary>
    /// Debuggee value for the loaded helper assembly. When it is non-null, LoadHelper does nothing.
    /// LoadType invokes GetType on it.
    /// </summary>
    private TValue debuggingHelp;

    private readonly IObjectValueAdaptor<TContext, TType, TValue> adapter;

    /// <summary>
    /// Resolved once in the constructor. Every static helper invocation in this class targets it,
    /// so it must exist before LoadLinq runs.
    /// </summary>
    private readonly TType targetHelperType;


    public DebuggingHelper(ILogger logger, 
                           [NotNull] TContext ctx, [NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter)
    {
      if (adapter == null || ctx == null) throw new ArgumentNullException();
      Logger = logger;
      this.adapter = adapter;
      // The order matters. LoadType calls GetType on debuggingHelp, so LoadHelper must come first.
      // LoadLinq calls GetMscorlibLocation, which needs targetHelperType, so it must come last.
      LoadHelper(ctx);
      LoadType(ctx, DebuggingHelp.DebuggingHelpTypeNames.TargetDebuggingHelperType);
      targetHelperType = adapter.GetType(ctx, DebuggingHelp.DebuggingHelpTypeNames.TargetDebuggingHelperType);
      LoadLinq(ctx);
    }

    public string GetMscorlibLocation(TContext context)
    {
      // The helper's static method of the same name is invoked, and CallToString turns the
      // returned debuggee value into a host string.
      return MakeHelperCall(context, ctx =>
                                     {
                                       var mscorlibFindingResult =
                                         adapter.Invocator.InvokeStaticMethod(ctx, targetHelperType,
                                                                              nameof(GetMscorlibLocation));
                                       return adapter.CallToString(ctx, mscorlibFindingResult.Result);
                                     });
    }

    [NotNull]
    public HashSet<string> GetNamespacesFromMsCorLib([NotNull] TContext ctx)
    {
      var namespacesResult = MakeHelperCall(ctx, context =>
                                                 {
                                                   var methodResult = adapter.Invocator.InvokeStaticMethod(context, targetHelperType, "GetAllNamespacesFromCorLib")
                                                                             .Result;
                                                   return methodResult.ToRawValue(adapter, context);
                                                 });
      // When TryToString gives null, the method logs a warning and returns an empty set instead of
      // throwing.
      var result = namespacesResult.TryToString();
      var hashSet = new HashSet<string>();
      if (result == null)
      {
        Logger.Warn("Failed to get all namespaces from MsCorLib via runtime call");
        return hashSet;
      }
      // Example: "System|System.IO||System" gives {System, System.IO}. Empty entries are dropped
      // and duplicates collapse.
      hashSet.AddRange(result.Split(mySeparator, StringSplitOptions.RemoveEmptyEntries));
      return hashSet;
    }

    public HashSet<string> GetAllPossibleExtensionsContainerNames(TContext ctx)
    {
      // Unlike GetNamespacesFromMsCorLib, the conversion to a string happens inside the helper
      // call, so it runs under the helper context.
      var result = MakeHelperCall(ctx, context =>
                                       {
                                         var methodResult = adapter.Invocator.InvokeStaticMethod(context, targetHelperType, "GetAllPossibleExtensionsContainerNames")
                                                                   .Result;
                                         return methodResult.ToRawValue(adapter, context).TryToString();
                                       });
      var hashSet = new HashSet<string>();
      if (result == null)
      {
        Logger.Warn("Failed to get all possible extensions containers via runtime call");
        return hashSet;
      }
      hashSet.AddRange(result.Split(mySeparator, StringSplitOptions.RemoveEmptyEntries));
      return hashSet;
    }

    public TValue GetTargetType(TContext ctx, string assemblyName)
    {
      return MakeHelperCall(ctx, context =>
                                 {
                                   var assemblyValue = adapter.CreateValue(context, assemblyName);
                                   return adapter.Invocator.InvokeStaticMethod(context, targetHelperType, "GetTypeFromName",
                                                                        assemblyValue).Result;
                                 });
    }

    public TValue LoadAssembly(TContext ctx, byte[] assemblyBlob)
    {
      // The byte array is created with the caller's ctx, outside the helper context, and only the
      // invocation runs under MakeHelperCall.
      var blobValue = adapter.CreateByteArray(ctx, assemblyBlob);
      return MakeHelperCall(ctx, context =>
                                 {
                                   return adapter.Invocator.InvokeStaticMethod(context, targetHelperType, nameof(LoadAssembly), blobValue).Result;
                                 });
    }

    public TValue GetTypeObject(TContext ctx, IMetadataType type)
    {
      // Class types from the runtime core library get an empty assembly name. Other class types
      // use their assembly's full name, or an empty name when it is unknown. Every other metadata
      // type is looked up by full name with an empty assembly name.
      if (type is IMetadataClassType ciType) {
        var assemblyName = MetadataUtil.IsRuntimeCoreLibType(ciType)
                             ? string.Empty
                             : ciType.Type.Assembly?.AssemblyName?.FullName ?? string.Empty;
        return this.GetTypeObject(ctx, assemblyName, ciType.FullName);
      }
      return this.GetTypeObject(ctx, string.Empty, type.FullName);
    }

    public TValue GetTypeObject(TContext ctx, [NotNull] string assemblyName, [NotNull] string typeFqn) =>
      MakeHelperCall(ctx, context => adapter.Invocator.InvokeStaticMethod(context, targetHelperType,
                                                                           "GetTypeByAssemblyAndTypeName",
                                                                           adapter.CreateValue(context, assemblyName),
                                                                           adapter.CreateValue(context, typeFqn)).Result);

    /// <summary>
    /// Doesn't work in .net core 1.1. Use <see cref="CreateDelegateForMethod"/> if possible
    /// </summary>
    [Obsolete("Doesn't work in .net core 1.1. Use 'CreateDelegateForMethod' if possible")]
    public TValue GetMethodFunctionPointer(TContext ctx, string assemblyName, string typeName, int methodToken)
    {
      return MakeHelperCall(ctx, context => adapter.Invocator.InvokeStaticMethod(context, targetHelperType,
                                                                                  "GetMethodPointer",
                                                                                  adapter.CreateValue(context, assemblyName),
                                                                                  adapter.CreateValue(context, typeName),
                                                                                  adapter.CreateValue(context, methodToken)).Result);
    }

    public TValue CreateDelegateForMethod([NotNull] TContext ctx, [NotNull] MethodInstantiation method,
                                          [NotNull] IMetadataClassType delegateType,
                                          IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
                                          [NotNull] TValue targetObjectCanBeNull)
    {
      // The owner type, the method's generic arguments and the delegate type all get the
      // substitution before they are resolved. Each GetTypeObject call is its own helper call, so
      // the runtime receives concrete Type objects.
      var methodOwnerType = method.MethodSpecification.OwnerType.SubstituteGenericArguments(substitution);
      var methodOwnerTypeObject = this.GetTypeObject(ctx, methodOwnerType);

      var tokenValue = adapter.CreateValue(ctx, (int) method.MethodSpecification.Method.Token.Value);

      var systemTypeType = adapter.GetType(ctx, "System.Type");
      var genericArguments = method.GenericArguments.Select(type => type.SubstituteGenericArguments(substitution))
                                            .Select(type => this.GetTypeObject(ctx, type)).ToArray();
      var delegateTypeObject = this.GetTypeObject(ctx, delegateType.SubstituteGenericArguments(substitution));

      // System.Type array with one entry per generic argument. It is empty for a non-generic
      // method.
      var genericArgumentsArray = adapter.CreateArray(ctx, systemTypeType, genericArguments);

      return MakeHelperCall(ctx, context => adapter.Invocator.InvokeStaticMethod(context, targetHelperType, "CreateDelegateForMethod",
                                                                                 methodOwnerTypeObject, tokenValue, genericArgumentsArray,
                                                                                 delegateTypeObject, targetObjectCanBeNull).Result);
    }

    internal LambdaHelperInstance<TContext, TType, TValue> CreateLambdaHelperInstance(TContext ctx)
    {
      var stubInstance = MakeHelperCall(ctx, context =>
                                             {
                                               return adapter.Invocator.InvokeStaticMethod(context, targetHelperType, "CreateLambdaDebuggingHelperInstance").Result;
                                             });
      // The helper creates the instance in the debuggee, and LambdaHelperInstance.Create wraps the
      // returned value for the host.
      return LambdaHelperInstance<TContext, TType, TValue>.Create(ctx, adapter, stubInstance);
    }

    /// <summary>
    /// Linq's path is derived from mscorlib's directory. Any exception from
    /// adapter.LoadAssemblyFrom switches to the reflection-based Assembly.LoadFrom path.
    /// </summary>
    private void LoadLinq(TContext ctx)
    {
      var mscorlibLocation = GetMscorlibLocation(ctx);
      var linqLocation = GetLinqLocation(mscorlibLocation);
      try
      {
        MakeHelperCall(ctx, context => adapter.LoadAssemblyFrom(context, linqLocation));
      }
      catch
      {
        // LoadUseLoadFrom catches and logs its own exceptions, so a failed Linq load in that path
        // does not abort construction.
        MakeHelperCall(ctx, context =>
                            {
                              LoadUseLoadFrom(context, linqLocation);
                              return true;
                            });
      }
    }

    private void LoadUseLoadFrom(TContext ctx, string location)
    {
      try
      {
        // Builds a call to the three-argument Assembly.LoadFrom(string, byte[],
        // AssemblyHashAlgorithm) overload: the location, an empty hash and 0 for the algorithm.
        // The explicit types array selects that overload, which is why the third type is the enum
        // and not the int value's own type.
        var args = new TValue[3];
        var types = new TType[3];
        args[0] = adapter.CreateValue(ctx, location);
        types[0] = adapter.GetValueType(ctx, args[0]);
        args[1] = adapter.CreateByteArray(ctx, new byte[0]);
        types[1] = adapter.GetValueType(ctx, args[1]);
        args[2] = adapter.CreateValue(ctx, 0);
        types[2] = adapter.GetType(ctx, "System.Configuration.Assemblies.AssemblyHashAlgorithm");
        MakeHelperCall(ctx, context => adapter.Invocator.InvokeStaticMethod(context, adapter.GetType(context, "System.Reflection.Assembly"),
                                                                             "LoadFrom",
                                                                             adapter.EmptyTypeArray, types, args));
      }
      catch (Exception e)
      {
        Logger.Warn(e, "Failed to LoadLinq");
      }
    }

    private string GetLinqLocation([NotNull] string mscorlibLocation)
    {
      // Example: if the separator is '/', then "/lib/mono/4.5/mscorlib.dll" keeps "/lib/mono/4.5/"
      // and appends the session's Linq file name. With no separator, lastIndexOf is -1, the prefix
      // is empty, and only the file name is returned.
      var lastIndexOf = mscorlibLocation.LastIndexOf(FileSystemPath.PathSeparatorChar, StringComparison.Ordinal);
      var linqPath = mscorlibLocation.Substring(0, lastIndexOf + 1);
      return linqPath + adapter.Session.SystemLinqFileName;
    }

    private void LoadHelper(TContext ctx)
    {
      if (debuggingHelp != null)
        return;
      // The assembly file is read on the host side and loaded into the debuggee from its bytes.
      // The resulting value is kept for later calls.
      var helperPath = FileSystemPath.TryParse(DebuggingHelp.TargetDebuggingHelper.Location);
      var helperBytes = helperPath.ReadAllBytes();
      debuggingHelp = MakeHelperCall(ctx, context => adapter.LoadAssembly(context, helperBytes));
    }

    private void LoadType(TContext ctx, string helperType)
    {
      var helperTypeValue = adapter.CreateValue(ctx, helperType);
      // The Type value returned by GetType is not kept. The constructor resolves the type handle
      // separately with adapter.GetType.
      MakeHelperCall(ctx, context =>
                          {
                            return adapter.Invocator.InvokeInstanceMethod(context.WithModifiedOptions(options =>
                                                                                                      {
                                                                                                        options.AllowInvokeWithCrossThreadDependency =
                                                                                                          true;
                                                                                                      }),
                                                                          debuggingHelp, "GetType", helperTypeValue);
                          });
    }

    /// <summary>
    /// The timeout and cross-thread settings apply to a derived context, so the caller's context is
    /// left as it was.
    /// </summary>
    private TContext HelperContext(TContext context) => context.WithAllowedCrossThreadDependency()
                                                               .WithTimeout(timeoutMilliseconds: LongHelperTimeout);

    /// <summary>
    /// func receives the derived helper context, so only work done inside the lambda gets the long
    /// timeout. Values created beforehand with the caller's ctx do not.
    /// </summary>
    private T MakeHelperCall<T>(TContext context, Func<TContext, T> func)
    {
      // Disable exception notifications received while evaluating helper methods
      return context.Session.WithCustomNotificationsMode(false, () => func(HelperContext(context)));
    }
  }
}
