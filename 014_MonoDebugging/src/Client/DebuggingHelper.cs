/*
 * Runs helper methods inside the debuggee by loading a helper assembly into it and invoking static
 * methods of its helper type. Every public call first resolves that type through
 * GetTargetHelperType, which asks the subclass's GetOrCreate methods for the assembly and the
 * type, passing factories that load the helper file's bytes into the debuggee and look the type
 * up. When the type has just been created, the Linq file is also loaded from mscorlib's folder.
 * Each remote call goes through MakeHelperCall, which turns custom session notifications off and
 * uses a context with cross-thread dependency allowed and a long timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugging.Backend;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.LambdaCompilation;
using Mono.Debugging.Evaluation.RuntimeInvocation;
using Mono.Debugging.Utils;
using Mono.DebuggingHelp;

namespace Mono.Debugging.Client
{
  public abstract class DebuggingHelper<TContext, TType, TValue> :
    IDebuggingHelper<TContext, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    /// <summary>
    /// Timeout given to every helper call through HelperContext.
    /// </summary>
    private const int LongHelperTimeout = 10000;
    /// <summary>
    /// Delimiter of the joined strings returned by the helper's namespace and extension-container
    /// methods.
    /// </summary>
    private readonly char[] mySeparator = {'|'};


    protected DebuggingHelper(ILogger logger) => Logger = logger;


    protected ILogger Logger { get; }

    /// <summary>
    /// Must be set before any member runs, since every helper call goes through it.
    /// </summary>
    [Autofac.Injected]
    public IObjectValueAdaptor<TContext, TType, TValue> Adapter { get; protected internal set; }

    /// <summary>
    /// Gets the helper assembly first, and runs the type factory only when the subclass supplies no
    /// stored type. Its failures are logged and rethrown.
    /// </summary>
    private TType GetTargetHelperType(TContext context)
    {
      var debuggingHelpAssembly = GetHelper(context);
      try
      {
        var created = false;
        Logger.Trace("Call GetOrCreateDebuggingHelpAssemblyType");
        var type = GetOrCreateDebuggingHelpAssemblyType(context, () =>
        {
          // Calls GetType on the loaded assembly so the helper type is loaded before the name
          // lookup on the next line; the returned value is discarded.
          LoadType(context, DebuggingHelpTypeNames.TargetDebuggingHelperType, debuggingHelpAssembly);
          var helperType = Adapter.GetType(context, DebuggingHelpTypeNames.TargetDebuggingHelperType);
          created = true;
          return helperType;
        });
        // Linq is loaded only when the type was just created. LoadLinq calls back into this method
        // through GetMscorlibLocation, so it must run after the factory has returned.
        if (created) LoadLinq(context);


        return type;
      }
      catch (Exception e)
      {
        Logger.Error(e, "Failed to get target helper type");
        throw;
      }
    }

    /// <summary>
    /// Returns the helper's mscorlib path, turned into a string by calling ToString inside the
    /// debuggee.
    /// </summary>
    public string GetMscorlibLocation(TContext context)
    {
      var helperType = GetTargetHelperType(context);

      return MakeHelperCall(context, ctx =>
      {
        var value = Adapter.Invocator.InvokeStaticMethod(ctx, helperType, nameof(TargetDebuggingHelper.GetMscorlibLocation)).Result;
        return Adapter.CallToString(ctx, value);
      });
    }

    [NotNull]
    public HashSet<string> GetNamespacesFromMsCorLib([NotNull] TContext ctx)
    {
      var helperType = GetTargetHelperType(ctx);

      var allNamespaces = MakeHelperCall(
          ctx,
          context => Adapter
            .Invocator
            .InvokeStaticMethod(context, helperType, nameof(TargetDebuggingHelper.GetAllNamespacesFromCorLib))
            .Result
            .ToRawValue(Adapter, context))
        .TryToString();

      var result = new HashSet<string>();
      // A null conversion result gives an empty set and a warning instead of an exception.
      if (allNamespaces == null)
      {
        Logger.Warn("Failed to get all namespaces from MsCorLib via runtime call");
        return result;
      }


      // Empty entries are dropped; for example, 'System|System.IO||' gives {System, System.IO}.
      result.AddRange(allNamespaces.Split(mySeparator, StringSplitOptions.RemoveEmptyEntries));
      return result;
    }


    public HashSet<string> GetAllPossibleExtensionsContainerNames(TContext ctx)
    {
      var helperType = GetTargetHelperType(ctx);
      var extensionsNames = MakeHelperCall(ctx, context =>
      {
        var names = Adapter
          .Invocator
          .InvokeStaticMethod(context, helperType, nameof(TargetDebuggingHelper.GetAllPossibleExtensionsContainerNames))
          .Result
          .ToRawValue(Adapter, context)
          .TryToString();

        return names;
      });

      var result = new HashSet<string>();
      if (extensionsNames == null)
      {
        Logger.Warn("Failed to get all possible extensions containers via runtime call");
        return result;
      }


      result.AddRange(extensionsNames.Split(mySeparator, StringSplitOptions.RemoveEmptyEntries));
      return result;
    }

    public TValue GetTargetType(TContext ctx, string assemblyName)
    {
      var helperType = GetTargetHelperType(ctx);

      return MakeHelperCall(ctx, context => Adapter.Invocator.InvokeStaticMethod(context, helperType, nameof(TargetDebuggingHelper.GetTypeFromName), Adapter.CreateValue(context, assemblyName)).Result);
    }

    public TValue LoadAssembly(TContext ctx, byte[] assemblyBlob)
    {
      var helperType = GetTargetHelperType(ctx);

      var blobValue = Adapter.CreateByteArray(ctx, assemblyBlob);
      return MakeHelperCall(ctx, context => Adapter.Invocator.InvokeStaticMethod(context, helperType, nameof(TargetDebuggingHelper.LoadAssembly), blobValue).Result);
    }

    public TValue GetTypeObject(TContext ctx, IMetadataType type)
    {
      if (type is IMetadataClassType classType)
      {
        // Core library types and class types with no assembly name get an empty assembly name.
        // Non-class types, handled below, always pass an empty name with only their full name.
        var typeAssemblyName = MetadataUtil.IsRuntimeCoreLibType(classType) ? string.Empty : classType.Type.Assembly?.AssemblyName?.FullName ?? string.Empty;
        return GetTypeObject(ctx, typeAssemblyName, classType.FullName);
      }

      return GetTypeObject(ctx, string.Empty, type.FullName);
    }

    public TValue GetTypeObject(TContext ctx, [NotNull] string assemblyName, [NotNull] string typeFqn)
    {
      var helperType = GetTargetHelperType(ctx);

      return MakeHelperCall(
        ctx,
        context => Adapter
          .Invocator
          .InvokeStaticMethod(context,
            helperType,
            nameof(TargetDebuggingHelper.GetTypeByAssemblyAndTypeName),
            Adapter.CreateValue(context, assemblyName),
            Adapter.CreateValue(context, typeFqn))
          .Result);
    }


    [Obsolete("Doesn't work in .net core 1.1. Use 'CreateDelegateForMethod' if possible")]
    public TValue GetMethodFunctionPointer(TContext ctx, string assemblyName, string typeName, int methodToken)
    {
      var helperType = GetTargetHelperType(ctx);

      return MakeHelperCall(ctx, context => Adapter
        .Invocator
        .InvokeStaticMethod(context,
          helperType,
          nameof(TargetDebuggingHelper.GetMethodPointer),
          Adapter.CreateValue(context, assemblyName),
          Adapter.CreateValue(context, typeName),
          Adapter.CreateValue(context, methodToken))
        .Result);
    }


    /// <summary>
    /// Builds every argument in the debuggee first, each after generic substitution: the owner
    /// type, the token, a Type[] of generic arguments and the delegate type. Each GetTypeObject
    /// makes its own helper call, and the helper method itself is then invoked once.
    /// </summary>
    public TValue CreateDelegateForMethod(
      [NotNull] TContext ctx,
      [NotNull] MethodInstantiation method,
      [NotNull] IMetadataClassType delegateType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      // This is an ObjectValue for instance method.
      // Can be `null` if debuggee method is static.
      [NotNull] TValue targetObjectCanBeNull)
    {
      var methodOwnerType = method.MethodSpecification.OwnerType.SubstituteGenericArguments(substitution);
      var methodOwnerTypeObject = GetTypeObject(ctx, methodOwnerType);
      // The metadata token value is narrowed to int for the helper's parameter.
      var tokenValue = Adapter.CreateValue(ctx, (int)method.MethodSpecification.Method.Token.Value);

      var typeType = Adapter.GetType(ctx, typeof(Type).FullName);
      var genericArgumentsTypes = method
        .GenericArguments
        .Select(type => GetTypeObject(ctx, type.SubstituteGenericArguments(substitution)))
        .ToArray();

      var delegateTypeObject = GetTypeObject(ctx, delegateType.SubstituteGenericArguments(substitution));

      var genericArgumentsArray = Adapter.CreateArray(ctx, typeType, genericArgumentsTypes);

      var helperType = GetTargetHelperType(ctx);
      return MakeHelperCall(ctx, context => Adapter.Invocator.InvokeStaticMethod(context, helperType, nameof(TargetDebuggingHelper.CreateDelegateForMethod), methodOwnerTypeObject, tokenValue, genericArgumentsArray, delegateTypeObject, targetObjectCanBeNull).Result);
    }

    internal LambdaHelperInstance<TContext, TType, TValue> CreateLambdaHelperInstance(TContext ctx)
    {
      var helperType = GetTargetHelperType(ctx);

      var helperInstanceValue = MakeHelperCall(ctx, context => Adapter.Invocator.InvokeStaticMethod(context, helperType, nameof(TargetDebuggingHelper.CreateLambdaDebuggingHelperInstance)).Result);

      return LambdaHelperInstance<TContext, TType, TValue>.Create(ctx, Adapter, helperInstanceValue);
    }

    /// <summary>
    /// Tries the adapter's LoadAssemblyFrom, and on any exception falls back to LoadUseLoadFrom,
    /// which only logs its own failures as warnings.
    /// </summary>
    private void LoadLinq(TContext ctx)
    {
      var mscorlibLocation = GetMscorlibLocation(ctx);
      var linqLocation = GetLinqLocation(mscorlibLocation);

      try
      {
        Logger.Info("Load linq");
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

    // ReSharper disable once UnusedMethodReturnValue.Local
    private void LoadUseLoadFrom(TContext ctx, string location)
    {
      // Calls the static Assembly.LoadFrom overload chosen by explicit parameter types (string,
      // byte[], AssemblyHashAlgorithm), passing the path, an empty byte array and a zero value.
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
        MakeHelperCall(ctx, context => Adapter
          .Invocator
          .InvokeStaticMethod(context, Adapter.GetType(context, typeof(System.Reflection.Assembly).FullName), "LoadFrom", Adapter.EmptyTypeArray, types, args));
      }
      catch (Exception e)
      {
        ((ILog) Logger).Warn(e, "Failed to LoadLinq");
      }
    }

    /// <summary>
    /// Keeps the text up to and including the last separator and appends the session's Linq file
    /// name. With '/' as the separator, '/lib/mono/mscorlib.dll' gives '/lib/mono/' plus that name.
    /// With no separator, lastIndex is -1, and only the file name is returned.
    /// </summary>
    private string GetLinqLocation(string mscorlibLocation)
    {
      var lastIndex = mscorlibLocation.LastIndexOf(FileSystemPath.PathSeparatorChar, StringComparison.Ordinal);
      var folder = mscorlibLocation.Substring(0, lastIndex + 1);
      return folder + Adapter.Session.SystemLinqFileName;
    }

    /// <summary>
    /// The factory reads the helper file's bytes from TargetDebuggingHelper.Location and loads them
    /// into the debuggee. Errors are logged and rethrown.
    /// </summary>
    private TValue GetHelper(TContext ctx)
    {
      try
      {
        Logger.Trace("Call GetOrCreateDebuggingHelpAssembly");
        return GetOrCreateDebuggingHelpAssembly(ctx, () =>
        {
          var location = FileSystemPath.TryParse(TargetDebuggingHelper.Location);
          var blob = location.ReadAllBytes();
          return MakeHelperCall(ctx, context => Adapter.LoadAssembly(context, blob));
        });
      }
      catch (Exception e)
      {
        Logger.Error(e, "Failed to get debugging help");
        throw;
      }
    }

    protected abstract TValue GetOrCreateDebuggingHelpAssembly(TContext context, Func<TValue> loadHelpAssembly);

    protected abstract TType GetOrCreateDebuggingHelpAssemblyType(TContext context, Func<TType> loadHelpAssemblyType);

    private void LoadType(TContext ctx, string helperType, TValue debuggingHelpAssembly)
    {
      var arg = Adapter.CreateValue(ctx, helperType);
      // The modified options let this GetType call depend on other threads.
      MakeHelperCall(ctx, context => Adapter
        .Invocator
        .InvokeInstanceMethod(
          context.WithModifiedOptions(options => options.AllowInvokeWithCrossThreadDependency = true),
          debuggingHelpAssembly,
          "GetType", arg));
    }

    /// <summary>
    /// Derives the context used by every helper call: cross-thread dependency allowed and
    /// LongHelperTimeout applied.
    /// </summary>
    private TContext HelperContext(TContext context)
    {
      return context
        .WithAllowedCrossThreadDependency()
        .WithTimeout(LongHelperTimeout);
    }


    /// <summary>
    /// Runs func with custom notifications disabled and hands it the helper context rather than the
    /// caller's. WithCustomNotificationsMode sets notifications to enabled afterwards, even when
    /// func throws.
    /// </summary>
    private T MakeHelperCall<T>(TContext context, Func<TContext, T> func)
    {
      return context.Session.WithCustomNotificationsMode(false, () => func(HelperContext(context)));
    }
  }
}
