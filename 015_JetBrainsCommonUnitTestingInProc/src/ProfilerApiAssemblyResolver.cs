/*
 * Uses reflection alone to add a handler to the Resolving event of the AssemblyLoadContext that
 * holds this assembly. When that context asks for the profiler API assembly, the handler loads the
 * DLL of that name from this assembly's directory. The constructor finds the type, the context and
 * the event by name, then emits a small stub that matches the event's delegate type and forwards
 * to the static handler. It subscribes that stub, and any lookup that returns null or any
 * exception leaves the resolver inert. Dispose removes the handler only if setup finished.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace JetBrains.Common.UnitTesting.InProcDataCollector
{
  class ProfilerApiAssemblyResolver : IDisposable
  {
    private const string ProfilerApiName = "JetBrains.Profiler.Api";

    private readonly object myLoadContext;
    private readonly EventInfo myResolvingEvent;
    private readonly Delegate myOnResolvingDelegate;
    /// <summary>
    /// Set only after the handler is attached, so Dispose never tries to remove a handler that was
    /// never added.
    /// </summary>
    private readonly bool myInitialized;

    public ProfilerApiAssemblyResolver()
    {
      try
      {
        var loadContextType = Type.GetType("System.Runtime.Loader.AssemblyLoadContext");
        // Null when the runtime has no such type, and the resolver then does nothing.
        if (loadContextType == null) return;

        var getLoadContextMethod = loadContextType.GetMethod("GetLoadContext");
        if (getLoadContextMethod == null) return;

        var thisAssembly = Assembly.GetExecutingAssembly();
        myLoadContext = getLoadContextMethod.Invoke(null, new object[] { thisAssembly });
        if (myLoadContext == null) return;

        myResolvingEvent = loadContextType.GetEvent("Resolving");
        if (myResolvingEvent == null) return;

        var onResolvingImplMethod = GetType().GetMethod(nameof(OnResolvingImpl), BindingFlags.Static | BindingFlags.NonPublic);
        if (onResolvingImplMethod == null) return;

        // The event expects a Func<AssemblyLoadContext, AssemblyName, Assembly>, a type this code
        // can't name at compile time. So an IL stub with exactly that signature pushes both
        // arguments and calls OnResolvingImpl, whose object parameter accepts the context.
        var onResolvingEmittedMethod = new DynamicMethod("OnResolving", typeof(Assembly), new[] { loadContextType, typeof(AssemblyName) });
        var ilGenerator = onResolvingEmittedMethod.GetILGenerator();
        ilGenerator.Emit(OpCodes.Ldarg_0);
        ilGenerator.Emit(OpCodes.Ldarg_1);
        ilGenerator.Emit(OpCodes.Call, onResolvingImplMethod);
        ilGenerator.Emit(OpCodes.Ret);

        // The same delegate instance is kept because removing the handler in Dispose needs it.
        myOnResolvingDelegate = onResolvingEmittedMethod.CreateDelegate(myResolvingEvent.EventHandlerType);
        myResolvingEvent.AddMethod.Invoke(myLoadContext, new object[] { myOnResolvingDelegate });

        myInitialized = true;
      }
      catch (Exception)
      {
      }
    }

    private static Assembly OnResolvingImpl(object loadContext, AssemblyName assemblyName)
    {
      // Returning null for every other name leaves those requests to other handlers or to the
      // normal failure.
      if (!Equals(assemblyName.Name, ProfilerApiName)) return null;

      var loadContextType = Type.GetType("System.Runtime.Loader.AssemblyLoadContext");
      if (loadContextType == null) return null;

      var loadFromAssemblyPathMethod = loadContextType.GetMethod("LoadFromAssemblyPath");
      if (loadFromAssemblyPathMethod == null) return null;

      var thisAssembly = Assembly.GetExecutingAssembly();
      var currentDir = System.IO.Path.GetDirectoryName(thisAssembly.Location);
      if (currentDir == null) return null;

      // For example, if this assembly sits in directory D, the file looked for is
      // D/JetBrains.Profiler.Api.dll.
      var dllPath = System.IO.Path.Combine(currentDir, $"{ProfilerApiName}.dll");
      return loadFromAssemblyPathMethod.Invoke(loadContext, new object[] { dllPath }) as Assembly;
    }

    public void Dispose()
    {
      if (!myInitialized) return;

      myResolvingEvent.RemoveMethod.Invoke(myLoadContext, new object[] { myOnResolvingDelegate });
    }
  }
}
