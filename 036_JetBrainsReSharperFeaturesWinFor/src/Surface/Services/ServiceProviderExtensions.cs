using System;
using System.ComponentModel.Design;
using JetBrains.Annotations;
using JetBrains.Diagnostics;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services
{
  /// <summary>
  /// Typed access to designer services: a surface, a surface manager, a site or a serialization manager.
  /// </summary>
  public static class ServiceProviderExtensions
  {
    [CanBeNull]
    public static T GetService<T>([NotNull] this IServiceProvider provider) where T : class
    {
      return provider.GetService(typeof(T)) as T;
    }

    /// <summary>
    /// Like GetService, but a missing provider (an unsited component) gives null too.
    /// </summary>
    [CanBeNull]
    public static T TryGetService<T>([CanBeNull] this IServiceProvider provider) where T : class
    {
      return provider?.GetService(typeof(T)) as T;
    }

    /// <summary>
    /// Registers the service under T in the provider's own service container.
    /// </summary>
    public static void AddService<T>([NotNull] this IServiceProvider provider, [NotNull] T service) where T : class
    {
      var container = provider as IServiceContainer ?? provider.GetService<IServiceContainer>().NotNull("IServiceContainer != null");
      container.AddService(typeof(T), service);
    }
  }
}
