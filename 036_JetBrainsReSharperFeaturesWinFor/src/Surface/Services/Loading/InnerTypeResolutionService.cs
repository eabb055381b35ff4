/*
 * Implements ITypeResolutionService for a designer by delegating to a shared
 * JetTypeResolutionService and its loader. The constructor feeds the type-to-assembly entries into
 * that shared service, so they apply to every user of it. Type lookups go through
 * HandleResolutionExceptions, which publishes bad-image failures on the viewable core-exception
 * property. It then rethrows or returns null according to throwOnError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Loading
{
  public class InnerTypeResolutionService : ITypeResolutionService
  {
    [NotNull] private readonly JetTypeResolutionService myCommonTypeResolutionService;
    [NotNull] private readonly IViewableProperty<ExternalException> myCoreException;
    [NotNull] private readonly ILogger myLogger;

    public InnerTypeResolutionService([NotNull] JetTypeResolutionService commonTypeResolutionService,
      [NotNull] IEnumerable<string> typeToAssemblyCache, [NotNull] IViewableProperty<ExternalException> coreException,
      [NotNull] ILogger logger)
    {
      myCommonTypeResolutionService = commonTypeResolutionService;
      myCoreException = coreException;
      myLogger = logger;

      commonTypeResolutionService.UpdateTypeToAssemblyCache(typeToAssemblyCache);
    }

    public Assembly GetAssembly(AssemblyName name)
    {
      // The one-argument overload never throws for a missing assembly.
      return GetAssembly(name, false);
    }

    public Assembly GetAssembly(AssemblyName name, bool throwOnError)
    {
      var assembly = myCommonTypeResolutionService.Loader.SafeGetAssemblyByName(name.FullName);
      if (assembly != null)
        return assembly;
      // A failed load becomes a TypeLoadException only when requested; otherwise the result is
      // null.
      if (throwOnError)
        throw new TypeLoadException($"Failed to load assembly {name}");
      return null;
    }

    public Type GetType(string name)
    {
      // The inner lookup is asked not to throw, but exceptions it still raises are caught and
      // swallowed here. One example is a TypeLoadException from a loaded assembly that lacks the
      // type.
      return HandleResolutionExceptions(
        () => myCommonTypeResolutionService.GetType(name, throwOnError: false),
        throwOnError: false);
    }

    public System.Type GetType(string name, bool throwOnError)
    {
      return HandleResolutionExceptions(
        () => myCommonTypeResolutionService.GetType(name, throwOnError: false),
        throwOnError: throwOnError);
    }

    public System.Type GetType(string name, bool throwOnError, bool ignoreCase)
    {
      return HandleResolutionExceptions(
        () => myCommonTypeResolutionService.GetType(name, throwOnError),
        throwOnError: throwOnError);
    }

    public void ReferenceAssembly(AssemblyName name)
    {
      myCommonTypeResolutionService.ReferenceAssembly(name);
    }

    public string GetPathOfAssembly(AssemblyName name)
    {
      return myCommonTypeResolutionService.GetPathOfAssembly(name);
    }
    
    private Type HandleResolutionExceptions(Func<Type> action, bool throwOnError)
    {
      try
      {
        return action();
      }
      catch (Exception exception)
      {
        // Only BadImageFormatException is published to the core-exception property, with an id
        // built from a fixed prefix and the exception's type name. Other exceptions are only
        // rethrown or swallowed.
        if (exception is BadImageFormatException)
          myCoreException.Value = new ExternalException(
            "Core3" + exception.GetType().Name,
            exception.Message,
            ExceptionPresentation.Debugger);
        if (throwOnError)
          throw;
        return null;
      }
    }

  }
}
