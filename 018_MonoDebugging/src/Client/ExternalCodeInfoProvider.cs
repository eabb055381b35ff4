using System;
using System.Linq;
using JetBrains.Annotations;
using Debugger.Common.OutputAssemblies;
using JetBrains.Metadata.Utils;
using Mono.Debugging.ExternalProviders;
using JetBrains.Util;

namespace Mono.Debugging.Client
{
  /// <summary>
  /// A provider for getting all needed debugging information derived from debugged code.
  /// </summary>
  /// <typeparam name="TFrame">A type representing method call frame</typeparam>
  /// <typeparam name="TType">A type representing a type from debugged code</typeparam>
  public abstract class ExternalCodeInfoProvider<TFrame, TType>
    where TFrame : class
    where TType : class
  {
    private readonly IOutputAssembliesProvider myOutputAssembliesProvider;
    private readonly ILogger myLogger;

    /// <summary>
    /// Decides whether the given stack frame represents external code (like Just My Code feature in VS)
    /// </summary>
    protected abstract bool IsJustMyCode([CanBeNull]TFrame frame);
    
    /// <summary>
    /// Retrieves assembly name from debugged stack frame
    /// </summary>
    [CanBeNull]
    protected abstract AssemblyNameInfo GetAssemblyInfo([NotNull]TFrame frame);

    /// <summary>
    /// Decides whether the given runtime type from the debugged code represents external code (like Just My Code feature in VS)
    /// </summary>
    protected abstract bool IsJustMyCode([CanBeNull] TType type);
    
    /// <summary>
    /// Retrieves assembly name from the given debuggee type
    /// </summary>
    [CanBeNull]
    protected abstract AssemblyNameInfo GetAssemblyInfo([NotNull] TType type);

    protected ExternalCodeInfoProvider(IOutputAssembliesProvider outputAssembliesProvider, ILogger logger)
    {
      myOutputAssembliesProvider = outputAssembliesProvider;
      myLogger = logger;
    }

    /// <summary>
    /// Retrieves an external code info from the given stack frame. 
    /// </summary>
    /// <param name="frame">A frame to get an external code info from. Must have an access to assembly name 
    /// via <see cref="GetAssemblyInfo(TFrame)"/> method</param>
    /// <returns>
    /// <list type="bullet">
    /// <item><description><see cref="ExternalCodeInfo.ExternalCode"/> <paramref name="frame"/> is not considered my code or the given assembly is not in the projects</description></item>
    /// <item><description><see cref="ExternalCodeInfo.UserCode"/> <paramref name="frame"/> is considered my code and belongs to some project in the loaded  solution</description></item>
    /// <item><description><see cref="ExternalCodeInfo.Unsure"/> <paramref name="frame"/> is null or has no assembly info or debugger is not connected to IDE</description></item>
    /// </list>
    /// </returns>
    public ExternalCodeInfo GetFrameInfo([CanBeNull]TFrame frame)
    {
      // Any exception from the derived hooks or the output-assemblies lookup is logged and
      // downgraded to Unsure, so a failing check never breaks stepping or stack display.
      try
      {
        // A null frame yields Unsure, while a null type in GetTypeInfo yields ExternalCode; the
        // two entry points differ on purpose per their docs.
        if (frame == null)
          return ExternalCodeInfo.Unsure;
        // Only frames that pass the Just My Code check are matched against project outputs;
        // anything else is external without asking the IDE.
        return IsJustMyCode(frame) ? GetInfo(frame, GetAssemblyInfo, myOutputAssembliesProvider) : 
          ExternalCodeInfo.ExternalCode;
      }
      catch (Exception e)
      {
        myLogger.Error(e);
        return ExternalCodeInfo.Unsure;
      }
    }

    /// <summary>
    /// Retrieves an external code info from the given type. 
    /// </summary>
    /// <param name="type">A type to get an external code info from. Must have an access to assembly name 
    /// via <see cref="GetAssemblyInfo(TType)"/> method</param>
    /// <returns>
    /// <list type="bullet">
    /// <item><description><see cref="ExternalCodeInfo.ExternalCode"/> if <paramref name="type"/> is null or is not considered my code or the given assembly is not in the projects</description></item>
    /// <item><description><see cref="ExternalCodeInfo.UserCode"/> if <paramref name="type"/> is considered my code and belongs to some project in the loaded  solution</description></item>
    /// <item><description><see cref="ExternalCodeInfo.Unsure"/> if <paramref name="type"/> has no assembly info or debugger is not connected to IDE</description></item>
    /// </list>
    /// </returns>
    public ExternalCodeInfo GetTypeInfo([CanBeNull]TType type)
    {
      try
      {
        // Unlike frames, a missing type counts as external code rather than Unsure.
        if (type == null)
          return ExternalCodeInfo.ExternalCode;
        return IsJustMyCode(type) ? GetInfo(type, GetAssemblyInfo, myOutputAssembliesProvider) : 
          ExternalCodeInfo.ExternalCode;
      }
      catch (Exception e)
      {
        myLogger.Error(e);
        return ExternalCodeInfo.Unsure;
      }
    }

    private static ExternalCodeInfo GetInfo<TArg>([NotNull] TArg arg, Func<TArg, AssemblyNameInfo> getAssemblyInfo,
      IOutputAssembliesProvider outputAssembliesProvider)
    {
      // A null assembly name means the owner cannot be matched to a project, so the answer is
      // Unsure rather than external.
      var assemblyInfo = getAssemblyInfo(arg);
      return assemblyInfo == null ? ExternalCodeInfo.Unsure : 
        GetExternalCodeInfoUsingAssembly(assemblyInfo, outputAssembliesProvider);
    }

    private static ExternalCodeInfo GetExternalCodeInfoUsingAssembly([NotNull] AssemblyNameInfo assemblyNameInfo,
      IOutputAssembliesProvider outputAssembliesProvider)
    {
      // Blocks on the task result; callers on a thread that the provider's task needs could wait
      // here until it completes.
      IOutputAssembliesInfo outputAssemblies = outputAssembliesProvider.GetOutputAssemblies().Result;
      // The empty instance marks that no project outputs are known (such as no IDE connection), so
      // no verdict can be given.
      if (outputAssemblies == OutputAssembliesInfo.EmptyInstance)
        return ExternalCodeInfo.Unsure;

      var assemblyInfos = outputAssemblies.GetOutputAssemblies(assemblyNameInfo);
      // Any output assembly matching the name makes the code user code; no match means external.
      return assemblyInfos.Any() ? ExternalCodeInfo.UserCode : ExternalCodeInfo.ExternalCode;
    }
  }
}
