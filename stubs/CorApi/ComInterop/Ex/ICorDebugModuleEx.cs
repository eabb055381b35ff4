// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): convenience members over
// the raw ICorDebugModule, ICorDebugAssembly and ICorDebugAppDomain calls; each asserts the HRESULT.
using System;
using System.Collections.Generic;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Debugger.CorApi.Utils;
using JetBrains.Util.Interop;
using SharpGen.Runtime;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public static class ICorDebugModuleEx
  {
    public static string GetName(this ICorDebugModule module) => LpwstrHelper.GetString(module.GetName, "ICorDebugModule.GetName");

    public static ICorDebugAssembly GetAssembly(this ICorDebugModule module)
    {
      Native.Check(module.GetAssembly(out var assembly), "ICorDebugModule.GetAssembly");
      return assembly;
    }

    public static ICorDebugFunction GetFunctionFromToken(this ICorDebugModule module, uint methodDef)
    {
      Native.Check(module.GetFunctionFromToken(methodDef, out var function), "ICorDebugModule.GetFunctionFromToken");
      return function;
    }

    public static bool IsInMemory(this ICorDebugModule module)
    {
      Native.Check(module.IsInMemory(out var inMemory), "ICorDebugModule.IsInMemory");
      return inMemory;
    }

    /// <summary>Marks the whole module as user code (or not) for Just My Code stepping.</summary>
    public static void SetJustMyCode(this ICorDebugModule module, bool isJustMyCode)
    {
      Native.Check(module.QIStrong<ICorDebugModule2>().SetJMCStatus(isJustMyCode, 0, null), "ICorDebugModule2.SetJMCStatus");
    }

    /// <summary>One of the module's metadata interfaces (IMetaDataImport, IMetaDataTables2, ...).</summary>
    public static T GetMetadataInterface<T>(this ICorDebugModule module) where T : ComObject
    {
      Native.Check(module.GetMetaDataInterface(typeof(T).GUID, out var pointer), "ICorDebugModule.GetMetaDataInterface");
      return (T) Activator.CreateInstance(typeof(T), pointer);
    }
  }

  public static class ICorDebugAssemblyEx
  {
    public static string GetName(this ICorDebugAssembly assembly) => LpwstrHelper.GetString(assembly.GetName, "ICorDebugAssembly.GetName");

    public static ICorDebugAppDomain GetAppDomain(this ICorDebugAssembly assembly)
    {
      Native.Check(assembly.GetAppDomain(out var appDomain), "ICorDebugAssembly.GetAppDomain");
      return appDomain;
    }

    public static IEnumerable<ICorDebugModule> GetModules(this ICorDebugAssembly assembly)
    {
      Native.Check(assembly.EnumerateModules(out var modules), "ICorDebugAssembly.EnumerateModules");
      return CorEnumUtil.ReadAll<ICorDebugModule>(modules.GetCount, modules.Next);
    }
  }

  public static class ICorDebugAppDomainEx
  {
    public static string GetName(this ICorDebugAppDomain appDomain) => LpwstrHelper.GetString(appDomain.GetName, "ICorDebugAppDomain.GetName");

    public static uint GetID(this ICorDebugAppDomain appDomain)
    {
      Native.Check(appDomain.GetID(out var id), "ICorDebugAppDomain.GetID");
      return id;
    }

    public static IEnumerable<ICorDebugAssembly> GetAssemblies(this ICorDebugAppDomain appDomain)
    {
      Native.Check(appDomain.EnumerateAssemblies(out var assemblies), "ICorDebugAppDomain.EnumerateAssemblies");
      return CorEnumUtil.ReadAll<ICorDebugAssembly>(assemblies.GetCount, assemblies.Next);
    }

    public static IEnumerable<ICorDebugThread> GetThreads(this ICorDebugAppDomain appDomain) => ((ICorDebugController) appDomain).GetThreads();
  }
}
