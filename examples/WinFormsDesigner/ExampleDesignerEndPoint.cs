/*
 * Hosts the WinForms designer's end of the protocol in this process. Once started, the endpoint
 * builds the protocol model, adds a type resolution service for each environment value, and opens
 * a window with a design surface for each active designer. Each surface gets type, resource and
 * post-processing services plus a loader, and is built from the designer's compile unit. Load
 * results and errors go back through the designer model's state and error message, and update
 * requests flush the surface. WinFormsScheduler runs queued actions on the thread of its hidden
 * control, and Run keeps that thread's message loop going until the lifetime ends.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Platform.RdFramework.ExternalProcess;
using JetBrains.Rd.Base;
using JetBrains.ReSharper.Features.WinForms.Designer.External;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Loading;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.PostProcessors;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Views.Controls;
using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;
using JetBrains.Util;

namespace WinFormsDesigner
{
  /// <summary>
  /// The designer's end, wired as the program's endpoint wires it (that type can't load on Mono: its base names WPF),
  /// with a WinForms window and message loop where the program has its WPF ones, and only the services that loading a
  /// form and sending its code back use.
  /// </summary>
  internal class ExampleDesignerEndPoint : ProtocolEndPoint<WinFormsProcessModel, WinFormsScheduler>
  {
    /// <summary>
    /// One manager serves every designer, so a service added to it in InitModel is available to
    /// every surface it creates.
    /// </summary>
    private readonly DesignSurfaceManager mySurfaceManager = new DesignSurfaceManager();

    public ExampleDesignerEndPoint() : base("WINFORMS_DESIGNER_PARENT_PROCESS_PID")
    {
      // Visual styles are turned on in the constructor, ahead of any window or control this
      // endpoint creates, as WinForms requires.
      System.Windows.Forms.Application.EnableVisualStyles();
    }

    protected override string ProtocolName => "Windows Forms External Designer";

    protected override void InitLogger(Lifetime lifetime, string path)
    {
    }

    protected override WinFormsScheduler InitDispatcher(Lifetime lifetime, ILogger logger) => new WinFormsScheduler();

    protected override WinFormsProcessModel InitModel(Lifetime lifetime, JetBrains.Rd.Protocol protocol)
    {
      var model = new WinFormsProcessModel(lifetime, protocol);
      // View calls the handler for each environment value, and each call adds a type resolution
      // service built from that environment's assembly paths.
      model.Environment.View(lifetime, (environmentLifetime, environment) => mySurfaceManager.AddService(
        new JetTypeResolutionService(environment.AssembliesPaths.Select(file => file.ToFileSystemPath()), model.ReferenceAssembly, Logger)));
      // Each designer placed in ActiveDesigners is handed to OnDesignerInfoDelivered with a
      // lifetime that ends when the designer is removed.
      model.ActiveDesigners.View(lifetime, OnDesignerInfoDelivered);
      // ExitProcess ends this process through Terminate, which is how the other end shuts it down.
      model.ExitProcess.Advise(lifetime, Terminate);
      return model;
    }

    private void OnDesignerInfoDelivered(Lifetime lifetime, int id, DesignerModel designerModel)
    {
      var window = new Form { Text = "Designer " + id, Size = new Size(500, 500) };
      var control = new WindowsFormsDesignerSurfaceControl(mySurfaceManager) { Dock = DockStyle.Fill };
      window.Controls.Add(control);
      // Closing the window is tied to the designer's lifetime, so removing the designer closes its
      // window.
      lifetime.OnTermination(window.Close);
      var designSurface = (JetDesignSurface) control.DesignSurface;
      // Subscribed before loading starts, so no Loaded event is missed. The first load error that
      // is an Exception sets FATAL_ERROR and the error message; otherwise the state becomes
      // NORMAL.
      designSurface.Loaded += (sender, args) =>
      {
        var error = designSurface.LoadErrors.OfType<Exception>().FirstOrDefault();
        designerModel.DesignerState.Value = error != null ? ExternalDesignerState.FATAL_ERROR : ExternalDesignerState.NORMAL;
        if (error != null)
          designerModel.ErrorMessage.Value = new ExternalException(error.Message, error.PrintToString(), ExceptionPresentation.Default);
      };

      // A designer tree without a compile unit is reported at once as a fatal error, and no window
      // is shown.
      var compileUnit = designerModel.DesignerTree.TryGetCompileUnit();
      if (compileUnit == null)
      {
        designerModel.ErrorMessage.Value = new ExternalException("Failed to complete designer loading", "", ExceptionPresentation.Default);
        designerModel.DesignerState.Value = ExternalDesignerState.FATAL_ERROR;
        return;
      }

      try
      {
        // These services go on the surface before BuildSurface loads the compile unit. The
        // JetTypeResolutionService found on the surface comes from the shared manager and is
        // wrapped here together with the designer's type-to-assembly cache.
        designerModel.DesignerState.Value = ExternalDesignerState.LOADING;
        var typeResolutionService = designSurface.GetService<JetTypeResolutionService>();
        designSurface.AddService<ITypeResolutionService>(new InnerTypeResolutionService(typeResolutionService, designerModel.TypeToAssemblyCache,
          new ViewableProperty<ExternalException>(null), Logger));
        // Resources are keyed by culture, so two files with the same culture make ToDictionary
        // throw, and the catch below reports that as a fatal error.
        var resourceFiles = designerModel.FileResources.ToDictionary(r => CultureInfo.GetCultureInfo(r.Culture), r => new ResourceFile(r.FileText, designerModel.DesignerState));
        designSurface.AddService<IResourceService>(new JetResourceService(resourceFiles, designerModel.DesignerState));
        var postProcessor = new CodeObjectProcessor();
        postProcessor.AddProcessor(o => o.UserData.Clear());
        designSurface.AddService<IJetDesignerUnitPostProcessor>(new JetDesignerCompileUnitPostProcessor(postProcessor));
        // The loader gets the designer's UpdateDesignerInfo signal, the route by which the form's
        // code travels back to the other end.
        designSurface.AddService(new JetDesignerLoader(designSurface, designerModel.UpdateDesignerInfo, designerModel.DesignerState));
        window.Show();
        control.BuildSurface(compileUnit);
      }
      catch (Exception e)
      {
        designerModel.ErrorMessage.Value = new ExternalException(e.Message, e.PrintToString(), ExceptionPresentation.Default);
        designerModel.DesignerState.Value = ExternalDesignerState.FATAL_ERROR;
      }
      // Advised even after a failed load: true calls ForceFlush, and false calls Flush.
      designerModel.RequestUpdate.Advise(lifetime, forceUpdate =>
      {
        if (forceUpdate)
          control.ForceFlush();
        else
          control.Flush();
      });
    }

    /// <summary>
    /// Firing ProcessInitialized once the dispatcher is running tells the other end it may now send
    /// the environment and designers.
    /// </summary>
    protected override void OnDispatcherStarted(Lifetime lifetime, WinFormsProcessModel protocolModel) => protocolModel.ProcessInitialized.Fire();

    /// <summary>
    /// The WinForms message loop, until the lifetime ends.
    /// </summary>
    protected override void Run(Lifetime lifetime, WinFormsScheduler dispatcher)
    {
      var context = new ApplicationContext();
      // ExitThread is queued through the scheduler so it runs on the message loop's own thread
      // when the lifetime ends; Application.Run then returns.
      lifetime.OnTermination(() => dispatcher.Queue(context.ExitThread));
      System.Windows.Forms.Application.Run(context);
    }
  }

  /// <summary>
  /// Runs the protocol's handlers on the WinForms thread.
  /// </summary>
  internal class WinFormsScheduler : IScheduler
  {
    /// <summary>
    /// BeginInvoke posts to the thread that created this control's handle, so the scheduler must be
    /// created on the thread that runs the message loop.
    /// </summary>
    private readonly Control myControl = new Control();

    public WinFormsScheduler()
    {
      // CreateControl creates the handle now, because BeginInvoke on a control without a handle
      // throws.
      myControl.CreateControl();
    }

    public void Queue(Action action) => myControl.BeginInvoke(action);
    /// <summary>
    /// True on the control's own thread, where InvokeRequired is false.
    /// </summary>
    public bool IsActive => !myControl.InvokeRequired;
    public bool OutOfOrderExecution => false;
  }
}
