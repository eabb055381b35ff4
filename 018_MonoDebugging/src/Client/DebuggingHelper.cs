/*
 * Runs helper code inside the debuggee, with one cache entry per AppDomain. On first use in a
 * domain, GetHelper loads the helper assembly from its bytes, and GetTargetHelperType loads the
 * helper type and then System.Linq. Each public method resolves that type, turns its arguments
 * into debuggee values, and calls one named static helper method through MakeHelperCall.
 * MakeHelperCall runs the call with invokes and cross-thread dependencies allowed and a longer
 * timeout. RemoveAppDomain drops a domain's entries so the next call reloads them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.DebuggingHelp;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.TreeVisitor;
using Mono.Debugging.Evaluation.TreeVisitor.LambdaCompilation;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Client
{
  [DebuggerSessionComponent]
  public class DebuggingHelper<TContext, TType, TValue> : IDebuggingHelper<TContext, TType, TValue>
    where TContext : EvaluationContext where TType : class where TValue : class
  {
    /// <summary>
    /// Passed to WithTimeout for every helper call, replacing the context's own timeout.
    /// </summary>
    private const int LongHelperTimeout = 10000;

    /// <summary>
    /// Helper assembly object keyed by AppDomain id, filled by GetHelper.
    /// </summary>
    private readonly ConcurrentDictionary<ulong, TValue> myDomainToDebuggingHelp;
    /// <summary>
    /// Helper type keyed by AppDomain id, filled by GetTargetHelperType.
    /// </summary>
    private readonly ConcurrentDictionary<ulong, TType> myDomainToDebuggingHelpType;

    private ILogger Logger { get; }

    [Injected]
    public IObjectValueAdaptor<TContext, TType, TValue> Adapter { get; protected internal set; }

    public DebuggingHelper(ILogger logger)
    {
      Logger = logger;
      myDomainToDebuggingHelp = new ConcurrentDictionary<ulong, TValue>();
      myDomainToDebuggingHelpType = new ConcurrentDictionary<ulong, TType>();
    }

    /// <summary>
    /// Both entries must go, otherwise a later call would reuse values from a domain that no longer
    /// exists.
    /// </summary>
    public void RemoveAppDomain(ulong id)
    {
      myDomainToDebuggingHelp.TryRemove(id, out _);
      myDomainToDebuggingHelpType.TryRemove(id, out _);
    }

    /// <summary>
    /// The assembly is fetched before the type lookup because LoadType needs it. The created flag
    /// is set only when this call's factory ran, so the Linq load is tied to first creation.
    /// </summary>
    private TType GetTargetHelperType(TContext context)
    {
      var debuggingHelpAssembly = GetHelper(context);
      try
      {
        bool created = false;
        TType helperType = myDomainToDebuggingHelpType.GetOrAdd(context.AppDomainId, _ =>
        {
          LoadType(context, DebuggingHelpTypeNames.TargetDebuggingHelperType, debuggingHelpAssembly);
          TType type = Adapter.GetType(context, DebuggingHelpTypeNames.TargetDebuggingHelperType);
          created = true;
          return type;
        });

        // Runs after the type is stored: LoadLinq calls GetMscorlibLocation, which calls back into
        // this method and now hits the cache instead of recursing.
        if (created)
          LoadLinq(context);
        return helperType;
      }
      catch (Exception e)
      {
        // A throwing factory leaves no cache entry, so the next call retries the load.
        Logger.Error(e, "Failed to get target helper type");
        throw;
      }
    }

    /// <summary>
    /// Asks the helper for the core library path and converts the returned debuggee value to a
    /// string.
    /// </summary>
    public string GetMscorlibLocation(TContext context)
    {
      var helperType = GetTargetHelperType(context);
      return MakeHelperCall(context, ctx =>
      {
        TValue mscorlibNameValue = Adapter.Invocator.InvokeStaticMethod(ctx, helperType, "GetMscorlibLocation").Result;
        return Adapter.CallToString(ctx, mscorlibNameValue);
      });
    }

    /// <summary>
    /// The helper returns one '|'-separated string, e.g. "System|System.IO" gives {"System",
    /// "System.IO"}. Empty entries are dropped, and a null result gives an empty set plus a
    /// warning.
    /// </summary>
    [NotNull]
    public HashSet<string> GetNamespacesFromMsCorLib([NotNull] TContext ctx)
    {
      TType helperType = GetTargetHelperType(ctx);
      var str = MakeHelperCall(ctx, context =>
        Adapter.Invocator.InvokeStaticMethod(context, helperType, "GetAllNamespacesFromCorLib").Result.ToRawValue(Adapter,
          context)).TryToString();
      var result = new HashSet<string>();
      if (str == null)
      {
        Logger.Warn("Failed to get all namespaces from MsCorLib via runtime call");
        return result;
      }

      result.AddRange(str.Split(mySeparator, StringSplitOptions.RemoveEmptyEntries));
      return result;
    }

    /// <summary>
    /// Same '|'-separated protocol as GetNamespacesFromMsCorLib, applied to the helper's list of
    /// extension container names.
    /// </summary>
    public HashSet<string> GetAllPossibleExtensionsContainerNames(TContext ctx)
    {
      TType helperType = GetTargetHelperType(ctx);
      var str = MakeHelperCall(ctx, context =>
        Adapter.Invocator.InvokeStaticMethod(context, helperType, "GetAllPossibleExtensionsContainerNames").Result
          .ToRawValue(Adapter, context).TryToString());
      var result = new HashSet<string>();
      if (str == null)
      {
        Logger.Warn("Failed to get all possible extensions containers via runtime call");
        return result;
      }

      result.AddRange(str.Split(mySeparator, StringSplitOptions.RemoveEmptyEntries));
      return result;
    }

    /// <summary>
    /// Passes the given string as the only argument of the helper's GetTypeFromName.
    /// </summary>
    public TValue GetTargetType(TContext ctx, string assemblyName)
    {
      TType helperType = GetTargetHelperType(ctx);
      return MakeHelperCall(ctx, context =>
        Adapter.Invocator.InvokeStaticMethod(context, helperType, "GetTypeFromName",
          Adapter.CreateValue(context, assemblyName)).Result);
    }

    /// <summary>
    /// The blob becomes a debuggee byte array before the helper type is resolved, and that array is
    /// then passed to the helper's LoadAssembly.
    /// </summary>
    public TValue LoadAssembly(TContext ctx, Byte[] assemblyBlob)
    {
      TValue blobValue = Adapter.CreateByteArray(ctx, assemblyBlob);
      TType helperType = GetTargetHelperType(ctx);
      return MakeHelperCall(ctx, context =>
        Adapter.Invocator.InvokeStaticMethod(context, helperType, "LoadAssembly", blobValue).Result);
    }

    /// <summary>
    /// Core library types get an empty assembly name; other class types use their assembly's full
    /// name, or an empty one if it is unknown. Non-class types are always sent with an empty
    /// assembly name and their FullName.
    /// </summary>
    public TValue GetTypeObject(TContext ctx, IMetadataType type)
    {
      if (type is IMetadataClassType classType)
      {
        var assemblyName = MetadataUtil.IsRuntimeCoreLibType(classType) ? string.Empty : classType.Type.Assembly?.AssemblyName?.FullName ?? string.Empty;
        return GetTypeObject(ctx, assemblyName, classType.FullName);
      }

      return GetTypeObject(ctx, string.Empty, type.FullName);
    }

    public TValue GetTypeObject(TContext ctx, [NotNull] string assemblyName, [NotNull] string typeFqn)
    {
      TType helperType = GetTargetHelperType(ctx);

      return MakeHelperCall(ctx, context =>
         Adapter.Invocator.InvokeStaticMethod(context, helperType, "GetTypeByAssemblyAndTypeName",
           Adapter.CreateValue(context, assemblyName), Adapter.CreateValue(context, typeFqn)).Result);
    }

    /// <summary>
    /// The owner type is genericType when one is given, otherwise the field's declaring type, with
    /// the substitution applied in both cases; the helper then finds the field by owner and
    /// metadata token.
    /// </summary>
    public TValue GetFieldInfo(TContext ctx, FieldSpecification field, IMetadataType genericType,
                               IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      TType helperType = GetTargetHelperType(ctx);

      IMetadataType fieldOwnerType = genericType != null
        ? genericType.SubstituteGenericArguments(substitution)
        : field.OwnerType.SubstituteGenericArguments(substitution);
      var fieldOwnerTypeObject = GetTypeObject(ctx, fieldOwnerType);

      // The token is passed as a 32-bit int value.
      TValue fieldTokenValue = Adapter.CreateValue(ctx, (int) field.Field.Token.Value);

      return MakeHelperCall(ctx, context =>
      {
        return Adapter.Invocator.InvokeStaticMethod(context, helperType, "GetField",
          fieldOwnerTypeObject, fieldTokenValue).Result;
      });
    }

    /// <summary>
    /// Obsolete in .net core 1.1, because function pointer for a method without full generic substitution is not valid.
    ///  Don't use this method if the generic substitution is not full and works in netframework, since fp doesn't work in netframework for generic types. 
    ///  Type.GetMethodFromHandle doesn't work in netframework for generic types, because handle is full generic (i.e. Type.GetMethodFromHandle(methodPointer).MethodHandle.Value != methodPointer)
    /// </summary>
    [Obsolete("Doesn't work in .net core 1.1. Use 'CreateDelegateForMethod' if possible")]
    public TValue GetMethodFunctionPointer(TContext ctx, string assemblyName, string typeName, int methodToken)
    {
      TType helperType = GetTargetHelperType(ctx);

      return MakeHelperCall(ctx, context =>
      {
        return Adapter.Invocator.InvokeStaticMethod(context, helperType, "GetMethodPointer",
          Adapter.CreateValue(context, assemblyName), Adapter.CreateValue(context, typeName),
          Adapter.CreateValue(context, methodToken)).Result;
      });
    }

    /// <summary>
    /// Like GetFieldInfo, but the method's generic arguments are also substituted and sent as a
    /// debuggee Type[] so the helper can build the instantiation.
    /// </summary>
    public TValue GetMethodInfo([NotNull] TContext ctx, [NotNull] MethodInstantiation method, IMetadataType genericType,
                                [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      TType helperType = GetTargetHelperType(ctx);

      IMetadataType methodOwnerType = genericType != null
        ? genericType.SubstituteGenericArguments(substitution)
        : method.MethodSpecification.OwnerType.SubstituteGenericArguments(substitution);
      var methodOwnerTypeObject = GetTypeObject(ctx, methodOwnerType);

      TValue methodTokenValue = Adapter.CreateValue(ctx, (int) method.MethodSpecification.Method.Token.Value);
      // Element type for the generic-argument array built below.
      var typeType = Adapter.GetType(ctx, typeof(Type).FullName);

      TValue[] array = method.GenericArguments
        .Select(type => type.SubstituteGenericArguments(substitution))
        .Select(type => GetTypeObject(ctx, type))
        .ToArray();
      TValue genericArgumentsArray = Adapter.CreateArray(ctx, typeType, array);

      return MakeHelperCall(ctx, context =>
      {
        return Adapter.Invocator.InvokeStaticMethod(context, helperType, "GetMethod", methodOwnerTypeObject,
          methodTokenValue, genericArgumentsArray).Result;
      });
    }

    /// <summary>
    /// Creates a delegate using <c>Delegate.CreateDelegate(type, methodTokenValue)</c> method.
    /// </summary>
    public TValue CreateDelegateForMethod([NotNull] TContext ctx, [NotNull] MethodInstantiation method,
      [NotNull] IMetadataClassType delegateType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      [NotNull] TValue targetObjectCanBeNull)
    {
      // Unlike GetMethodInfo, the owner type always comes from the method itself, since there is
      // no genericType override here.
      var methodOwnerTypeObject = GetTypeObject(ctx,
        method.MethodSpecification.OwnerType.SubstituteGenericArguments(substitution));

      TValue tokenValue = Adapter.CreateValue(ctx, (int) method.MethodSpecification.Method.Token.Value);
      var typeType = Adapter.GetType(ctx, typeof(Type).FullName);

      var array = method.GenericArguments
        .Select(type => type.SubstituteGenericArguments(substitution))
        .Select(type => GetTypeObject(ctx, type))
        .ToArray();

      // Delegate.CreateDelegate should know delegate type to create delegate properly
      var delegateTypeObject = GetTypeObject(ctx, delegateType.SubstituteGenericArguments(substitution));
      TValue genericArgumentsArray = Adapter.CreateArray(ctx, typeType, array);

      // The helper type is resolved after all arguments are built, so the helper call receives the
      // owner type, token, Type[] of generic arguments, delegate type and target object together.
      TType helperType = GetTargetHelperType(ctx);
      return MakeHelperCall(ctx, context =>
        Adapter.Invocator.InvokeStaticMethod(context, helperType, "CreateDelegateForMethod",
          methodOwnerTypeObject, tokenValue, genericArgumentsArray, delegateTypeObject, targetObjectCanBeNull).Result);
    }

    /// <summary>
    /// Wraps the instance returned by the helper in a LambdaHelperInstance bound to this context
    /// and adapter.
    /// </summary>
    public LambdaHelperInstance<TContext, TType, TValue> CreateLambdaHelperInstance(TContext ctx)
    {
      var helperType = GetTargetHelperType(ctx);
      TValue helperInstance = MakeHelperCall(ctx, context =>
        Adapter.Invocator.InvokeStaticMethod(context, helperType, "CreateLambdaDebuggingHelperInstance").Result);

      return LambdaHelperInstance<TContext, TType, TValue>.Create(ctx, Adapter, helperInstance);
    }

    /// <summary>
    /// Loads System.Linq from the core library's directory. If the adapter's LoadAssemblyFrom
    /// throws, it falls back to a reflective Assembly.LoadFrom whose own failures are only logged.
    /// </summary>
    private void LoadLinq(TContext ctx)
    {
      string mscorlibLocation = GetMscorlibLocation(ctx);
      string linqLocation = GetLinqLocation(mscorlibLocation);
      try
      {
        MakeHelperCall(ctx, context => Adapter.LoadAssemblyFrom(context, linqLocation));
      }
      catch
      {
        MakeHelperCall(ctx, context =>
        {
          LoadUseLoadFrom(context, linqLocation);
          return true;
        });
      }
    }

    /// <summary>
    /// Calls the LoadFrom overload that takes a path, a hash byte array and an
    /// AssemblyHashAlgorithm. It passes an empty hash and 0 (None), and the explicit types array
    /// picks that overload.
    /// </summary>
    private void LoadUseLoadFrom(TContext ctx, string location)
    {
      try
      {
        var args = new TValue[3];
        var types = new TType[3];

        args[0] = Adapter.CreateValue(ctx, location);
        types[0] = Adapter.GetValueType(ctx, args[0]);
        args[1] = Adapter.CreateByteArray(ctx, new byte[0]);
        types[1] = Adapter.GetValueType(ctx, args[1]);
        args[2] = Adapter.CreateValue(ctx, 0);
        types[2] = Adapter.GetType(ctx, "System.Configuration.Assemblies.AssemblyHashAlgorithm");

        MakeHelperCall(ctx, context =>
        {
          return Adapter.Invocator.InvokeStaticMethod(context, Adapter.GetType(context, "System.Reflection.Assembly"),
            "LoadFrom", Adapter.EmptyTypeArray, types, args);
        });
      }
      catch (Exception e)
      {
        Logger.Warn(e, "Failed to LoadLinq");
      }
    }

    /// <summary>
    /// E.g. "/x/mscorlib.dll" with '/' as separator gives "/x/" plus SystemLinqFileName. With no
    /// separator, LastIndexOf returns -1 and only the file name is returned.
    /// </summary>
    private string GetLinqLocation(string mscorlibLocation)
    {
      var lastSlashIndex = mscorlibLocation.LastIndexOf(FileSystemPathUtil.PathSeparatorChar, StringComparison.Ordinal);
      var directory = mscorlibLocation.Substring(0, lastSlashIndex + 1);
      return directory + Adapter.Session.SystemLinqFileName;
    }

    /// <summary>
    /// Reads the helper DLL from its local path and loads its bytes into the debuggee once per
    /// AppDomain. Non-evaluator failures are logged and rethrown, while EvaluatorException
    /// propagates unlogged.
    /// </summary>
    private TValue GetHelper(TContext ctx)
    {
      try
      {
        return myDomainToDebuggingHelp.GetOrAdd(ctx.AppDomainId, _ =>
        {
          FileSystemPath helperLocation = FileSystemPath.TryParse(TargetDebuggingHelper.Location);
          byte[] dllContent = helperLocation.ReadAllBytes();
          return MakeHelperCall(ctx, context => Adapter.LoadAssembly(context, dllContent));
        });
      }
      catch (Exception e) when (!(e is EvaluatorException))
      {
        Logger.Error(e, "Failed to get debugging help");
        throw;
      }
    }

    /// <summary>
    /// Invokes the assembly object's GetType(string) in the debuggee to force the named type to
    /// load; the result is discarded.
    /// </summary>
    private void LoadType(TContext ctx, string helperType, TValue debuggingHelpAssembly)
    {
      TValue arg = Adapter.CreateValue(ctx, helperType);
      MakeHelperCall(ctx, context => Adapter.Invocator.InvokeInstanceMethod(context.WithModifiedOptions(options =>
      {
        // This call can indirectly call a type constructor (because the assembly might be loaded not fully (we trace it by fact that type is missing)), so this flag is required
        options.AllowInvokeWithCrossThreadDependency = true;
      }), debuggingHelpAssembly, "GetType", arg));
    }

    /// <summary>
    /// Every helper invocation uses this: invokes allowed, cross-thread dependency allowed, and the
    /// long timeout.
    /// </summary>
    private TContext HelperContext(TContext context) => context.WithAllowedInvokes().WithAllowedCrossThreadDependency(allow: true).WithTimeout(LongHelperTimeout);

    /// <summary>
    /// Runs func with the helper context while the session's custom notifications mode is set to
    /// false, and returns func's result.
    /// </summary>
    private T MakeHelperCall<T>(TContext context, Func<TContext, T> func) =>
        context.Session.WithCustomNotificationsMode(false, () => func(HelperContext(context)));

    /// <summary>
    /// Separator for the lists returned as single strings by the helper.
    /// </summary>
    private readonly char[] mySeparator = {'|'};
  }
}
