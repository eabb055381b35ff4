/*
 * Each of the four methods swaps the surface's layout-guide behaviour by replacing the
 * DesignerOptionService in the surface's own service container with a new subclass instance. They
 * follow the same steps: fetch the container, remove the current option service if one is found,
 * then register the replacement. The most recent call decides which behaviour the surface uses, so
 * they can be called again at any time to switch modes.
 */
#region

using System.ComponentModel.Design;
using JetBrains.Annotations;
using JetBrains.Diagnostics;

#endregion

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface
{
  static public class DesignSurfaceExtensions
  {
    /// <summary>
    /// Enables snap lines. It throws through NotNull if the surface offers no IServiceContainer, so
    /// it needs a surface that still holds its services.
    /// </summary>
    static public void ActivateSnapLines([NotNull] this DesignSurface surface)
    {
      var serviceProvider = (IServiceContainer)surface.GetService(typeof(IServiceContainer)).NotNull("serviceProvider != null");
      var currentService = serviceProvider.GetService(typeof(DesignerOptionService)) as DesignerOptionService;
      // Removing first matters: the framework's ServiceContainer throws when a second service of
      // the same type is added.
      if (currentService != null)
        serviceProvider.RemoveService(typeof(DesignerOptionService));

      var service = new Services.Options.DesignerOptionServiceExt4SnapLines();
      serviceProvider.AddService(typeof(DesignerOptionService), service);
    }

    /// <summary>
    /// Enables a grid of the given cell size, with snapping to that grid.
    /// </summary>
    static public void ActivateGrid([NotNull] this DesignSurface surface, System.Drawing.Size gridSize)
    {
      var serviceProvider = (IServiceContainer)surface.GetService(typeof(IServiceContainer)).NotNull("serviceProvider != null");
      var currentService = serviceProvider.GetService(typeof(DesignerOptionService)) as DesignerOptionService;
      if (currentService != null)
        serviceProvider.RemoveService(typeof(DesignerOptionService));

      var service = new Services.Options.DesignerOptionServiceExt4Grid(gridSize);
      serviceProvider.AddService(typeof(DesignerOptionService), service);
    }

    /// <summary>
    /// Shows a grid of the given size, but components are not snapped to it.
    /// </summary>
    static public void ActivateGridWithoutSnapping([NotNull] this DesignSurface surface, System.Drawing.Size gridSize)
    {
      var serviceProvider = (IServiceContainer)surface.GetService(typeof(IServiceContainer)).NotNull("serviceProvider != null");
      var currentService = serviceProvider.GetService(typeof(DesignerOptionService)) as DesignerOptionService;
      if (currentService != null)
        serviceProvider.RemoveService(typeof(DesignerOptionService));

      var service = new Services.Options.DesignerOptionServiceExt4GridWithoutSnapping(gridSize);
      serviceProvider.AddService(typeof(DesignerOptionService), service);
    }

    /// <summary>
    /// Turns off both the grid and the snap lines.
    /// </summary>
    static public void ActivateNoGuides([NotNull] this DesignSurface surface)
    {
      var serviceProvider = (IServiceContainer)surface.GetService(typeof(IServiceContainer)).NotNull("serviceProvider != null");
      var currentService = serviceProvider.GetService(typeof(DesignerOptionService)) as DesignerOptionService;
      if (currentService != null)
        serviceProvider.RemoveService(typeof(DesignerOptionService));

      var service = new Services.Options.DesignerOptionServiceExt4NoGuides();
      serviceProvider.AddService(typeof(DesignerOptionService), service);
    }
  }
}
