/*
 * Publishes the design surface's protected service container so that other code can add or remove
 * services on the surface directly.
 */
#region

using System;
using System.ComponentModel.Design;

#endregion

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface
{
  /// <summary>
  /// Provide access to protected members
  /// </summary>
  public class JetDesignSurface : DesignSurface
  {
    public JetDesignSurface(IServiceProvider parentProvider) : base(parentProvider)
    {     
    }

    public IServiceContainer Container => ServiceContainer;

  }
}
