/*
 * Hosts a design surface in the right panel of a split container and a JetPropertyGrid in the left
 * one. The constructor wires the surface's events. Each closed designer transaction raises
 * Application idle, selection changes update the grid, and added components are forwarded through
 * ComponentAdded once loading has succeeded. DisplayControl finds the JetDesignerLoader among the
 * surface's services: the first call loads, and later calls reload once a load has succeeded.
 * OnSurfaceIsLoaded shows either the load errors or the designer view. Dispose clears the grid's
 * site before tearing down the surface.
 */
#region

using System;
using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Diagnostics;
using JetBrains.Rd.Base;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Keyboard;

#endregion

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Views.Controls
{
  /// <summary>
  ///   The base user control for the designer.  Should host the designer surface and
  ///   a grid for property browsing.
  /// </summary>
  public class WindowsFormsDesignerSurfaceControl : DesignerUserControl
  {
    [NotNull] readonly IDesignerHost myDesignerHost;
    [NotNull] readonly JetDesignSurface mySurface;
    /// <summary>
    /// Set only after a load without errors. It selects Load or Reload in DisplayControl and gates
    /// ComponentAdded, and nothing resets it.
    /// </summary>
    bool myIsLoadedAndReady;
    /// <summary>
    /// Set before the surface is disposed, so a nested Dispose call caused by the surface disposing
    /// this control skips the teardown.
    /// </summary>
    bool myIsSurfaceDisposed;

    IContainer components;
    SplitContainer splitContainer;
    Panel designerPanel;
    JetPropertyGrid jetPropertyGrid;

    public Signal<object> ComponentAdded { get; } = new Signal<object>();

    public WindowsFormsDesignerSurfaceControl(IServiceProvider parentProvider)
    {
      mySurface = new JetDesignSurface(parentProvider);
      InitializeComponent();

      mySurface.Loaded += OnSurfaceIsLoaded;
      myDesignerHost = mySurface.GetService<IDesignerHost>().NotNull("mySurface.GetService<IDesignerHost>() != null");
      // Raising Idle after each transaction lets Application.Idle handlers run after every
      // designer change.
      myDesignerHost.TransactionClosed += delegate(object sender, DesignerTransactionCloseEventArgs args)
      {
        System.Windows.Forms.Application.RaiseIdle(args);
      };

      var selectionService = myDesignerHost.GetService<ISelectionService>().NotNull("myDesignerHost.GetService<ISelectionService>() != null");
      selectionService.SelectionChanged += delegate
      {
        jetPropertyGrid.SetSelectedObject(selectionService);
      };

      mySurface.ActivateSnapLines();

      var changeService = mySurface.GetService<IComponentChangeService>().NotNull("changeService != null");
      changeService.ComponentAdded += delegate(object sender, ComponentEventArgs args)
      {
        // Components created while loading are not reported.
        if (myIsLoadedAndReady)
          ComponentAdded.Fire(args);
      };
    }

    public DesignSurface DesignSurface { get { return mySurface; } }

    protected override void InitializeSurface()
    {
      // Has to be performed after component has been added to a form.
      mySurface.ActivateSnapLines();
    }

    public override void DisplayControl(CodeCompileUnit designerCompileUnit)
    {
      var designerLoader = mySurface.GetService<JetDesignerLoader>();
      // If no JetDesignerLoader is registered on the surface, neither branch loads anything.
      if (!myIsLoadedAndReady)
      {
        if (designerLoader != null)
          designerLoader.Load(designerCompileUnit);
      }
      else
      {
        designerLoader?.Reload(designerCompileUnit);
      }
    }

    public override void DisplayControl(Type rootComponentType)
    {
      var service = mySurface.GetService<JetDesignerLoader>();
      service?.Load(rootComponentType);
    }

    void OnSurfaceIsLoaded(object sender, LoadedEventArgs e)
    {
      // The errors are printed into a label that fills the designer panel. The ready flag stays
      // false, so the next DisplayControl tries a full load again.
      if (mySurface.LoadErrors.Count > 0)
      {
        var label = new Label { Text = mySurface.LoadErrors.PrintToString(), Dock = DockStyle.Fill, Parent = designerPanel };

        label.Parent = designerPanel;
      }
      else
      {
        myIsLoadedAndReady = true;

        if (mySurface.View is Control control)
        {
          control.Dock = DockStyle.Fill;
          control.Parent = designerPanel;
          control.KeyDown += (o, args) =>
          {
            // The keyboard service is looked up on every key press, and the key data is passed on
            // unchanged.
            var designerKeyboardService = mySurface.GetService<IDesignerKeyboardService>();

            designerKeyboardService.HandleKey(args.KeyData);
          };
        }
      }
    }

    void jetPropertyGrid_SelectedObjectsChanged(object sender, EventArgs e)
    {
      // Only a Component has a site. The grid takes that site so the events tab can reach the
      // designer's services, and the tab type is added on every selection change.
      if (!(jetPropertyGrid.SelectedObject is Component component))
        return;

      jetPropertyGrid.Site = component.Site;
      jetPropertyGrid.PropertyTabs.AddTabType(typeof(EventsTab));
      jetPropertyGrid.ShowEvents(true);
    }

    public void Flush()
    {
      // The surface's Flush reaches the loader's Flush only when the design is modified.
      // ForceFlush below always publishes.
      mySurface.Flush();
    }

    public void ForceFlush()
    {
      mySurface.GetService<JetDesignerLoader>()?.ForceFlush();
    }

    protected override void Dispose(bool disposing)
    {
      // The grid carries the selected component's site; disposed with it, it would remove that component from
      // the designer.
      if (disposing)
        jetPropertyGrid.Site = null;
      if (disposing && components != null)
        components.Dispose();
      // Together with the flag, this check keeps the surface from being disposed twice.
      if (disposing && !myIsSurfaceDisposed)
      {
        // The surface disposes its services: this control too, where the endpoint adds it. Mono's surface is one of
        // its own services and disposes itself before the others, so the menu command service, which asks the
        // surface for the selection service when disposed, goes first.
        myIsSurfaceDisposed = true;
        (mySurface.GetService(typeof(IMenuCommandService)) as IDisposable)?.Dispose();
        mySurface.Dispose();
      }

      base.Dispose(disposing);
    }

    void InitializeComponent()
    {
      splitContainer = new SplitContainer();
      jetPropertyGrid = new JetPropertyGrid();
      designerPanel = new Panel();
      ((ISupportInitialize)splitContainer).BeginInit();
      splitContainer.Panel1.SuspendLayout();
      splitContainer.Panel2.SuspendLayout();
      splitContainer.SuspendLayout();
      SuspendLayout();
      //
      // splitContainer
      //
      splitContainer.Dock = DockStyle.Fill;
      splitContainer.Location = new System.Drawing.Point(0, 0);
      splitContainer.Margin = new Padding(4, 5, 4, 5);
      splitContainer.Name = "splitContainer";
      splitContainer.Panel1.Controls.Add(jetPropertyGrid);
      splitContainer.Panel2.Controls.Add(designerPanel);
      splitContainer.Size = new System.Drawing.Size(1664, 1059);
      splitContainer.SplitterDistance = 331;
      splitContainer.TabIndex = 0;
      //
      // jetPropertyGrid
      //
      jetPropertyGrid.Dock = DockStyle.Fill;
      jetPropertyGrid.Location = new System.Drawing.Point(0, 0);
      jetPropertyGrid.Margin = new Padding(6);
      jetPropertyGrid.Name = "jetPropertyGrid";
      jetPropertyGrid.Size = new System.Drawing.Size(331, 1059);
      jetPropertyGrid.TabIndex = 1;
      jetPropertyGrid.SelectedObjectsChanged += jetPropertyGrid_SelectedObjectsChanged;
      //
      // designerPanel
      //
      designerPanel.Dock = DockStyle.Fill;
      designerPanel.Location = new System.Drawing.Point(0, 0);
      designerPanel.Margin = new Padding(4, 5, 4, 5);
      designerPanel.Name = "designerPanel";
      designerPanel.Size = new System.Drawing.Size(1329, 1059);
      designerPanel.TabIndex = 0;
      //
      // WindowsFormsDesignerSurfaceControl
      //
      AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
      AutoScaleMode = AutoScaleMode.Dpi;
      Controls.Add(splitContainer);
      Margin = new Padding(4, 5, 4, 5);
      Name = "WindowsFormsDesignerSurfaceControl";
      Size = new System.Drawing.Size(1664, 1059);
      splitContainer.Panel1.ResumeLayout(false);
      splitContainer.Panel2.ResumeLayout(false);
      ((ISupportInitialize)splitContainer).EndInit();
      splitContainer.ResumeLayout(false);
      ResumeLayout(false);
    }
  }
}
