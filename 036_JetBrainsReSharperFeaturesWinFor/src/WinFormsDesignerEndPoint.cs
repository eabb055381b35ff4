/*
 * Runs an out-of-process Windows Forms designer that a host drives over an Rd protocol model.
 * InitDispatcher creates the WPF application, InitModel subscribes to the model, and each
 * environment delivery registers shared services on the DesignSurfaceManager. Each entry in
 * ActiveDesigners gets its own window and design surface, loaded from a serialized compile unit.
 * Surface events are reported back through DesignerState, ErrorMessage and ProcessWindowId, and
 * host signals (RequestUpdate, ReloadSurface, SelectedToolboxItem) are forwarded to the surface.
 * Environment variables choose between an off-screen embedded window and a visible standalone one,
 * and whether a flush is forced after loading.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using JetBrains.Collections.Viewable;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Utils;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Keyboard;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Loading;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.PostProcessors;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Views;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Views.Controls;
using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;
using JetBrains.Rd.Impl;
using JetBrains.Platform.RdFramework.ExternalProcess;
using JetBrains.Rd.Base;
using JetBrains.Util;
using JetBrains.Util.Logging;
using LogLevel = JetBrains.Util.LoggingLevel;
namespace JetBrains.ReSharper.Features.WinForms.Designer.External
{
  internal class WinFormsDesignerEndPoint :
    ProtocolEndPoint<WinFormsProcessModel, JetWpfApplication>
  {
    /// <summary>
    /// Holds the services shared by every design surface; FillCommonServices fills it, and
    /// CreateRootForm passes it to each new window.
    /// </summary>
    private readonly DesignSurfaceManager mySurfaceManager;
    /// <summary>
    /// Set only by InitDispatcher; FillCommonServices registers it as the IScheduler, so it must be
    /// assigned before environment info arrives or a null scheduler is registered.
    /// </summary>
    private JetWpfApplication Application;
    protected override string ProtocolName { get; } = "Windows Forms External Designer";
    public WinFormsDesignerEndPoint() : base("WINFORMS_DESIGNER_PARENT_PROCESS_PID")
    {
      // Both calls precede creating any WinForms window, since SetCompatibleTextRenderingDefault
      // throws once a window exists.
      System.Windows.Forms.Application.EnableVisualStyles();
      System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
      mySurfaceManager = new DesignSurfaceManager();
    }
    protected override void InitLogger(Lifetime lifetime, string path)
    {
      // The XML config is applied even when no log path is given; an empty or unparseable path
      // adds no file listener.
      LogManager.Instance.SetConfig(new XmlLogConfigModel(), false);
      var logPath = FileSystemPath.TryParse(path);
      if (logPath.IsNullOrEmpty())
        return;
      var logEventListener = new FileLogEventListener(logPath, false, null);
      LogManager.Instance.AddOmnipresentLogger(lifetime, logEventListener, LogLevel.TRACE);
    }
    protected override WinFormsProcessModel InitModel(Lifetime lifetime, JetBrains.Rd.Protocol protocol)
    {
      Logger.Info("Init model");
      var model = new WinFormsProcessModel(lifetime, protocol);
      // Environment info may arrive later than the model; each value gets its own lifetime from
      // the View.
      model.Environment.View(lifetime, (environmentLifetime, environmentModel) =>
      {
        OnEnvironmentInfoDelivered(environmentLifetime, environmentModel, model);
      });
      // The View gives each designer entry its own lifetime, and OnDesignerInfoDelivered ties the
      // window's closing to it.
      model.ActiveDesigners.View(lifetime, OnDesignerInfoDelivered);
      Logger.Verbose("Firing 'Initialized' event");
      model.ExitProcess.Advise(lifetime, base.Terminate);
      return model;
    }
    private void OnEnvironmentInfoDelivered(Lifetime lifetime, WinFormsDesignerEnvironmentModel environmentModel,
      WinFormsProcessModel processModel)
    {
      // Attaching the editor through TypeDescriptor is process-wide, so every Image-typed property
      // on any surface uses JetResourceEditor.
      TypeDescriptor.AddAttributes(typeof(Image),
        new EditorAttribute(typeof(JetResourceEditor), typeof(UITypeEditor)));
      mySurfaceManager.AddService<ILogger>(Logger);
      FillCommonServices(environmentModel, processModel, mySurfaceManager);
    }
    private void OnDesignerInfoDelivered(Lifetime lifetime, int designerId, DesignerModel designerModel)
    {
      // Any non-empty value turns on headless mode, which forces a flush once the surface has
      // loaded.
      var isInHeadlessMode = Environment.GetEnvironmentVariable("WINFORMS_DESIGNER_HEADLESS_MODE");
      var designerWindow = CreateRootForm();
      var designSurface = (JetDesignSurface) designerWindow.DesignerForm.DesignSurface;
      // Passed to InnerTypeResolutionService below. When it holds a value while load errors exist,
      // that value is reported instead of the first load error and is then reset to null so it is
      // not reported again.
      var coreException = new ViewableProperty<ExternalException>(null);
      // Runs after BuildSurface completes. It turns the LOADING state into NORMAL or FATAL_ERROR,
      // depending on whether LoadErrors contains an Exception.
      designSurface.Loaded += (sender, args) =>
      {
        var error = designSurface.LoadErrors.OfType<Exception>().FirstOrDefault();
        designerModel.DesignerState.Value = error != null
          ? ExternalDesignerState.FATAL_ERROR
          : ExternalDesignerState.NORMAL;
        if (error != null)
        {
          if (coreException.Value != null)
          {
            designerModel.ErrorMessage.Value = coreException.Value;
            coreException.Value = null;
          }
          else
            designerModel.ErrorMessage.Value =
              new ExternalException(error.Message, error.PrintToString(), ExceptionPresentation.Default);
          var loadErrors = designSurface.LoadErrors.OfType<Exception>().ToList();
          foreach (var ex in loadErrors)
            Logger.Error(ex);
          // Even when coreException supplied the message, VS-related errors replace it with the
          // fixed compatibility message, shown topmost at the caret.
          if (VsComparabilityProcessor.HasVsRelatedErrors(loadErrors))
            designerModel.ErrorMessage.Value = new ExternalException(
              VsComparabilityProcessor.ComparabilityProblemMessage,
              error.PrintToString(), ExceptionPresentation.ErrorTopMostAtCaret);
        }

        if (!StringUtil.IsNullOrEmpty(isInHeadlessMode))
          designerWindow.DesignerForm.ForceFlush();
        designerWindow.Visibility = Visibility.Visible;
        var unEmbeddingMode = Environment.GetEnvironmentVariable("WINFORMS_DESIGNER_UNEMBEDDING_MODE");
        // In embedded mode the native window handle is sent to the host through ProcessWindowId.
        // In unembedding mode no handle is sent, because the window is already visible on its own.
        if (StringUtil.IsNullOrEmpty(unEmbeddingMode))
        {
          var handle = new WindowInteropHelper(designerWindow).Handle;
          designerModel.ProcessWindowId.Value = handle.ToString();
        }

        designerModel.SelectedToolboxItem.Advise(lifetime, item =>
        {
          (designSurface.GetService<IToolboxService>() as JetToolboxService)?.SetSelectedItem(item);
        });
        // Once a component is dropped onto the form, the host is told to clear its toolbox
        // selection so the next click does not add another component.
        designerWindow.DesignerForm.ComponentAdded.Advise(lifetime, o => { designerModel.ClearToolboxSelection.Fire(); });
      };

      var compileUnit = designerModel.DesignerTree.TryGetCompileUnit();
      // Bytes that do not yield a compile unit end the setup at once. In that case none of the
      // request, reload, change or lifetime subscriptions below are made.
      if (compileUnit == null)
      {
        designerModel.ErrorMessage.Value = new ExternalException("Failed to complete designer loading", "",
          ExceptionPresentation.Default);
        designerModel.DesignerState.Value = ExternalDesignerState.FATAL_ERROR;
        return;
      }

      try
      {
        // Throws when the unit has no namespace; the catch below then reports FATAL_ERROR.
        var userNamespace = compileUnit.Namespaces[0].Name;
        designSurface.AddService<WindowsFormsDesignerSurfaceControl>(designerWindow.DesignerForm);
        designerModel.DesignerState.Value = ExternalDesignerState.LOADING;
        var defaultEventBindingService = new JetDefaultEventBindingService(designSurface, designerModel.ExistingHandlers, designerModel.GenerateEventHandler, designerModel.ShowEventHandler, Logger);
        designSurface.AddService<IEventBindingService>(defaultEventBindingService);
        var typeResolutionService = designSurface.GetService<JetTypeResolutionService>();
        var innerTypeResolutionService =
          new InnerTypeResolutionService(typeResolutionService, designerModel.TypeToAssemblyCache, coreException,
            Logger);
        designSurface.AddService<ITypeResolutionService>(innerTypeResolutionService);
        // Keyed by culture, so two resources with the same culture name, or an unknown culture
        // name, throw and are caught below as a fatal load error.
        var resourceFiles = designerModel.FileResources.ToDictionary(r => CultureInfo.GetCultureInfo(r.Culture),
          r => new ResourceFile(r.FileText, designerModel.DesignerState));
        var jetResourceService = new JetResourceService(resourceFiles, designerModel.DesignerState);
        designSurface.AddService<IResourceService>(jetResourceService);
        var postProcessor = new CodeObjectProcessor();
        postProcessor.AddProcessor(o => { o.UserData.Clear(); });
        // Trims the user namespace from type references that begin with it and also end with it.
        // For example, with namespace "App", "App.Form1.App" becomes "Form1.App".
        postProcessor.AddProcessor(o =>
        {
          if (o is CodeTypeReference typeReference)
          {
            var baseType = typeReference.BaseType;
            if (baseType.StartsWith(userNamespace + ".") && baseType.EndsWith("." + userNamespace))
              typeReference.BaseType = typeReference.BaseType.Substring(userNamespace.Length + 1);
          }
        });
        designSurface.AddService<IJetDesignerUnitPostProcessor>(new JetDesignerCompileUnitPostProcessor(postProcessor));
        var keyboardService = new JetKeyboardService(designSurface);
        designSurface.AddService<IDesignerKeyboardService>(keyboardService);
        // Each binding names the service type it needs from the surface, along with the action to
        // run on that service when the key combination is pressed.
        keyboardService.AddBinding<IMenuCommandService>(Keys.Control | Keys.C,
          service => service.GlobalInvoke(StandardCommands.Copy));
        keyboardService.AddBinding<IMenuCommandService>(Keys.Control | Keys.V,
          service => service.GlobalInvoke(StandardCommands.Paste));
        keyboardService.AddBinding<IMenuCommandService>(Keys.Control | Keys.X,
          service => service.GlobalInvoke(StandardCommands.Cut));
        keyboardService.AddBinding<IMenuCommandService>(Keys.Delete,
          service => service.GlobalInvoke(StandardCommands.Delete));
        keyboardService.AddBinding<JetUndoEngine>(Keys.Control | Keys.Z,
          undoer => undoer.TryUndo());
        keyboardService.AddBinding<JetUndoEngine>(Keys.Control | Keys.Shift | Keys.Z,
          undoer => undoer.TryRedo());
        keyboardService.AddBinding<IMenuCommandService>(Keys.Control | Keys.A,
          mcs => mcs.GlobalInvoke(StandardCommands.SelectAll));
        var menuCommandService = new MenuCommandService(designSurface);
        designSurface.AddService<IMenuCommandService>(menuCommandService);
        var loader = new JetDesignerLoader(designSurface, designerModel.UpdateDesignerInfo, designerModel.DesignerState);
        designSurface.AddService(loader);
        // Assemblies known to the type resolution loader are resolvable only inside this scope,
        // which covers both showing the window and building the surface.
        using (CurrentDomainAssemblyResolver.WithKnownAssemblies(typeResolutionService.Loader))
        {
          designerWindow.Show();
          designerWindow.BuildSurface(compileUnit);
        }
      }
      catch (Exception e)
      {
        // Any failure during service setup or surface building is reported to the host instead of
        // crashing the process.
        designerModel.ErrorMessage.Value =
          new ExternalException(e.Message, e.PrintToString(), ExceptionPresentation.Default);
        designerModel.DesignerState.Value = ExternalDesignerState.FATAL_ERROR;
      }
      // These subscriptions are made even if loading failed, so later reloads and flushes can
      // still reach the window.
      designerModel.RequestUpdate.Advise(lifetime, forceUpdate =>
      {
        // A true value calls ForceFlush and a false value calls Flush; which one the host asks for
        // is up to the host.
        if (forceUpdate)
          designerWindow.DesignerForm.ForceFlush();
        else
          designerWindow.DesignerForm.Flush();
      });
      designerModel.ReloadSurface.Advise(lifetime, bytes =>
      {
        // Reload requests whose bytes cannot be read as a compile unit are ignored, and the
        // current surface stays as it is.
        var reloadedUnit = bytes.TryGetCompileUnit();
        if (reloadedUnit != null)
          designerWindow.ReloadSurface(reloadedUnit);
      });
      // Asserts the change service exists; this runs outside the try, so an assertion failure is
      // not turned into FATAL_ERROR.
      var changeService = designSurface.GetService<IComponentChangeService>().NotNull("changeService != null");
      changeService.ComponentAdded += (sender, args) =>
      {
        designerModel.DesignerState.Value = ExternalDesignerState.NEED_RELOAD;
      };
      changeService.ComponentRename += (sender, args) =>
      {
        designerModel.DesignerState.Value = ExternalDesignerState.NEED_RELOAD;
      };
      changeService.ComponentChanged += (sender, args) =>
      {
        // The only change skipped is one on a JetPropertyGrid component where both old and new
        // values are null; every other change marks the designer for reload.
        if (args.NewValue != null || args.OldValue != null || args.Component.GetType() != typeof(JetPropertyGrid))
          designerModel.DesignerState.Value = ExternalDesignerState.NEED_RELOAD;
      };
      changeService.ComponentRemoved += (sender, args) =>
      {
        designerModel.DesignerState.Value = ExternalDesignerState.NEED_RELOAD;
      };
      // The lifetime ends when this designer's entry leaves ActiveDesigners, which closes its
      // window.
      lifetime.OnTermination(() =>
      {
        designerWindow.Close();
      });
    }

    /// <summary>
    /// Registers services shared by all surfaces: the scheduler, project resources, type resolution
    /// over the environment's assembly paths, the toolbox and type discovery built on that
    /// resolution service. The per-designer setup later retrieves JetTypeResolutionService from the
    /// surface and expects to find it here.
    /// </summary>
    private void FillCommonServices(WinFormsDesignerEnvironmentModel environmentModel,
      WinFormsProcessModel processModel, DesignSurfaceManager surfaceManager)
    {
      surfaceManager.AddService<IScheduler>(Application);
      var projectResourceService = new JetProjectResourceService(environmentModel.ProjectResources,
        environmentModel.ProjectFolderPath.Path, processModel.AddProjectResourceItem);
      surfaceManager.AddService(projectResourceService);
      var typeResolutionService =
        new JetTypeResolutionService(environmentModel.AssembliesPaths.Select(file => file.ToFileSystemPath()),
          processModel.ReferenceAssembly, Logger);
      surfaceManager.AddService(typeResolutionService);
      var toolboxService = new JetToolboxService(surfaceManager);
      surfaceManager.AddService<IToolboxService>(toolboxService);
      var typeDiscoveryService = new JetTypeDiscoveryService(typeResolutionService);
      surfaceManager.AddService<ITypeDiscoveryService>(typeDiscoveryService);
    }

    protected override void Run(Lifetime lifetime, JetWpfApplication dispatcher)
    {
      dispatcher.Run();
    }

    /// <summary>
    /// Fires ProcessInitialized only after the dispatcher has started, so the host sends work once
    /// this process can handle it.
    /// </summary>
    protected override void OnDispatcherStarted(Lifetime lifetime, WinFormsProcessModel protocolModel)
    {
      Logger.Verbose("Firing 'Initialized' event");
      protocolModel.ProcessInitialized.Fire();
    }

    protected override JetWpfApplication InitDispatcher(Lifetime lifetime, ILogger logger)
    {
      Application = new JetWpfApplication(lifetime, logger);
      return Application;
    }
    /// <summary>
    /// The default (embedded) window is a 1x1 tool window at -2000,-2000, kept off-screen and out
    /// of the taskbar until the host embeds it by handle. When WINFORMS_DESIGNER_UNEMBEDDING_MODE
    /// is set, the window is instead a borderless 500x500 window, centered on screen and shown in
    /// the taskbar.
    /// </summary>
    private JetBrains.ReSharper.Features.WinForms.Designer.External.Views.WinFormsDesignerWindow CreateRootForm()
    {
      var unEmbeddingMode = Environment.GetEnvironmentVariable("WINFORMS_DESIGNER_UNEMBEDDING_MODE");
      if (StringUtil.IsNullOrEmpty(unEmbeddingMode))
        return new JetBrains.ReSharper.Features.WinForms.Designer.External.Views.WinFormsDesignerWindow(mySurfaceManager)
        {
          Height = 1,
          Width = 1,
          WindowStyle = WindowStyle.ToolWindow,
          ShowInTaskbar = false,
          WindowStartupLocation = WindowStartupLocation.Manual,
          Top = -2000,
          Left = -2000
        };
      else
        return new JetBrains.ReSharper.Features.WinForms.Designer.External.Views.WinFormsDesignerWindow(mySurfaceManager)
        {
          Height = 500,
          Width = 500,
          WindowStyle = WindowStyle.None,
          ShowInTaskbar = true,
          WindowStartupLocation = WindowStartupLocation.CenterScreen,
          Top = 0,
          Left = 0
        };
    }
  }
}
