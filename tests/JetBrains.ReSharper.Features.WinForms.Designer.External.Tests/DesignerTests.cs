using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Serialization;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Keyboard;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Loading;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.PostProcessors;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Views.Controls;
using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;
using JetBrains.Util;
using Xunit;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Tests
{
  /// <summary>
  /// The designer's jobs on a small form, through the surface classes wired as the endpoint wires them (the endpoint
  /// itself needs WPF, which Mono lacks).
  /// </summary>
  public class DesignerTests
  {
    [Fact]
    public void LoadsAFormAndFlushesItBackUnchanged()
    {
      // The form is serialized and read back, so loading starts from the same round trip the
      // designer's input goes through.
      var designer = new Designer(SampleForm.Create().Serialize().TryGetCompileUnit());
      Assert.Empty(designer.LoadErrors);
      // Names are sorted ordinally, which puts "Form1" before the lower-case ones.
      Assert.Equal(new[] { "Form1", "button1", "label1" }, designer.ComponentNames());

      // A plain Flush with nothing changed is expected to send a single update with no tree.
      // ForceFlush then sends the whole tree.
      designer.Control.Flush();
      Assert.Null(designer.Updates.Single().DesignerTree);
      designer.Control.ForceFlush();
      var code = Designer.ToCSharp(designer.Updates.Last().DesignerTree.TryGetCompileUnit());
      Assert.Contains("this.button1.Text = \"OK\";", code);
      Assert.Contains("this.label1.Text = \"Hello\";", code);
      Assert.Contains("this.Controls.Add(this.label1);", code);
      Assert.Equal(ExternalDesignerState.Completed, designer.State.Value);
    }

    [Fact]
    public void AnAddedComponentComesBackInTheUpdate()
    {
      var designer = new Designer(SampleForm.Create().Serialize().TryGetCompileUnit());
      var added = new List<object>();
      // Every component the designer adds is recorded.
      designer.Control.ComponentAdded.Advise(Lifetime.Eternal, added.Add);
      var host = designer.Surface.GetService<IDesignerHost>();
      // CreateComponent sites the check box under the given name; adding it to the form's Controls
      // puts it on the form.
      var checkBox = (CheckBox) host.CreateComponent(typeof(CheckBox), "checkBox1");
      ((Form) host.RootComponent).Controls.Add(checkBox);
      // Only one ComponentAdded is expected, so adding the control to Controls doesn't raise a
      // second.
      Assert.Single(added);

      // After a change, Flush carries a tree that holds both the new component and the existing
      // ones.
      designer.Control.Flush();
      var code = Designer.ToCSharp(designer.Updates.Single().DesignerTree.TryGetCompileUnit());
      Assert.Contains("this.checkBox1 = new System.Windows.Forms.CheckBox();", code);
      Assert.Contains("this.button1.Text = \"OK\";", code);
    }

    [Fact]
    public void AProjectResourceImageIsReadAndWrittenByTheSerializers()
    {
      // A randomly named temporary folder, deleted recursively in finally even if the test fails.
      var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
      try
      {
        ReadAndWriteProjectResource(folder.FullName);
      }
      finally
      {
        folder.Delete(true);
      }
    }

    private static void ReadAndWriteProjectResource(string folder)
    {
      Directory.CreateDirectory(Path.Combine(folder, "Properties"));
      using (var writer = new ResXResourceWriter(Path.Combine(folder, "Properties", "Resources.resx")))
      {
        // A 3 by 2 bitmap, so the size can later show that the image was read from this file.
        writer.AddResource("Logo", new Bitmap(3, 2));
        // A string resource, which the field list below is expected to leave out.
        writer.AddResource("Title", "not an image");
      }
      // Maps the resx path, relative to folder, to the resource class name that the code refers
      // to.
      var resources = new JetProjectResourceService(new[] { new ProjectResourceFileInfo(new FilePath("Properties/Resources.resx", true), "Demo.Properties.Resources") },
        folder, new Signal<ProjectResourceItem>());
      Assert.Equal(new[] { "Logo" }, resources.GetProjectResourceFile("Demo.Properties.Resources").GetAllFields());
      // Built from the unit directly, without serializing it, and with the project resources added
      // as a service.
      var designer = new Designer(SampleForm.Create(), resources);
      var host = designer.Surface.GetService<IDesignerHost>();
      var button = (Button) host.Container.Components["button1"];
      // Mono's serialization manager asks the providers only where it finds no serializer, so the provider is
      // asked here as the .NET Framework's manager asks it.
      var manager = (DesignerSerializationManager) designer.Surface.GetService<IDesignerSerializationManager>();
      var provider = new JetSerializationProvider();
      // The session and the root context let the serializers resolve "this" to the form while
      // reading and writing statements.
      using (manager.CreateSession())
      {
        ((IDesignerSerializationManager) manager).Context.Push(new RootContext(new CodeThisReferenceExpression(), host.RootComponent));
        // this.button1.Image = global::Demo.Properties.Resources.Logo, marked by the IDE as a project resource
        var value = new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("Demo.Properties.Resources"), "Logo");
        // These two UserData entries mark the expression as a reference to a project resource and
        // name its class.
        value.UserData["ProjectGlobalResource"] = true;
        value.UserData["ResourceClassStrongName"] = "Demo.Properties.Resources";
        var read = new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "button1"), "Image"), value);
        // The provider is given the default Button serializer and returns the one that is used.
        var componentSerializer = (CodeDomSerializer) provider.GetSerializer(manager, manager.GetSerializer(typeof(Button), typeof(CodeDomSerializer)), typeof(Button), typeof(CodeDomSerializer));
        // Reading the assignment is expected to load the bitmap from the resx into the button's
        // Image.
        componentSerializer.Deserialize(manager, new CodeStatementCollection(new CodeStatement[] { read }));
        Assert.Equal(new Size(3, 2), button.Image.Size);

        // The member serializer writes the Image property back as the same project resource
        // reference, not as an embedded value.
        var memberSerializer = (MemberCodeDomSerializer) provider.GetSerializer(manager, manager.GetSerializer(typeof(PropertyDescriptor), typeof(MemberCodeDomSerializer)), typeof(PropertyDescriptor), typeof(MemberCodeDomSerializer));
        var written = new CodeStatementCollection();
        memberSerializer.Serialize(manager, button, TypeDescriptor.GetProperties(button)["Image"], written);
        Assert.Equal("this.button1.Image = global::Demo.Properties.Resources.Logo;", Designer.ToCSharp(written.Cast<CodeStatement>().Single()).Trim());
      }
    }

    [Fact]
    public void AKeyboardCommandReachesItsMenuCommand()
    {
      var designer = new Designer(SampleForm.Create());
      // The keyboard service is registered on the surface, and Ctrl+A is bound to SelectAll
      // through the menu command service.
      var keyboard = new JetKeyboardService(designer.Surface);
      designer.Surface.AddService<IDesignerKeyboardService>(keyboard);
      keyboard.AddBinding<IMenuCommandService>(Keys.Control | Keys.A, service => service.GlobalInvoke(StandardCommands.SelectAll));
      var selection = designer.Surface.GetService<ISelectionService>();
      // One component is selected after loading.
      Assert.Equal(1, selection.SelectionCount);

      // Ctrl+A pressed on the designer's view.
      var view = (Control) designer.Surface.View;
      // OnKeyDown is protected, so reflection calls it to act as the key press. Afterwards all
      // three components are expected to be selected.
      typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
        .Invoke(view, new object[] { new KeyEventArgs(Keys.Control | Keys.A) });
      Assert.Equal(3, selection.SelectionCount);
    }

    [Fact]
    public void AFormThatCantBeReadOrLoadedIsAnError()
    {
      // Bytes that aren't a serialized unit give null instead of throwing.
      Assert.Null(new byte[] { 1, 2, 3 }.TryGetCompileUnit());

      // A form whose base type can't be resolved still loads, but with load errors.
      var designer = new Designer(SampleForm.Create("Demo.MissingBaseForm"));
      Assert.NotEmpty(designer.LoadErrors);
    }

    [Fact]
    public void TheLastGuidesPresetIsTheOneInUse()
    {
      // Mono's DesignerOptions are not implemented, so the presets' values can't be read back here.
      var surface = new DesignSurface();
      // Each call installs a different option service, and only the type of the last one is
      // checked. Grid without snapping is in between, so it must be replaced by the no-guides
      // call.
      surface.ActivateGrid(new Size(16, 16));
      Assert.Equal("DesignerOptionServiceExt4Grid", surface.GetService(typeof(DesignerOptionService)).GetType().Name);
      surface.ActivateGridWithoutSnapping(new Size(16, 16));
      surface.ActivateNoGuides();
      Assert.Equal("DesignerOptionServiceExt4NoGuides", surface.GetService(typeof(DesignerOptionService)).GetType().Name);
    }

    [Fact]
    public void AClosedDesignerReleasesItsSurface()
    {
      var designer = new Designer(SampleForm.Create().Serialize().TryGetCompileUnit());
      // As the endpoint does, the control is one of its surface's services.
      designer.Surface.AddService<WindowsFormsDesignerSurfaceControl>(designer.Control);
      // Becomes true only when the surface raises Disposed.
      var released = false;
      designer.Surface.Disposed += (sender, args) => released = true;

      // Disposing the control is expected to dispose its surface.
      designer.Control.Dispose();
      Assert.True(released);
    }

    [Fact]
    public void AnArrayTypeNameResolvesToTheArrayType()
    {
      // With no assembly paths, only known types resolve. Array names resolve with their rank, so
      // "[,]" gives a two-dimensional array.
      var typeResolution = new JetTypeResolutionService(new FileSystemPath[0], new Signal<FilePath>(), Logger.GetLogger("Designer"));
      Assert.Equal(typeof(string[]), typeResolution.GetType("System.String[]", false));
      Assert.Equal(typeof(int[,]), typeResolution.GetType("System.Int32[,]", false));
    }

    [Fact]
    public void TheDesignerDataIsClearedFromAnEventHandlersListenerToo()
    {
      var unit = SampleForm.Create();
      // The handler's delegate carries designer data that the processor must also reach.
      var listener = new CodeDelegateCreateExpression(new CodeTypeReference(typeof(System.EventHandler)), new CodeThisReferenceExpression(), "button1_Click");
      listener.UserData["designer"] = new object();
      var initialize = unit.Namespaces[0].Types[0].Members.OfType<CodeMemberMethod>().Single();
      // The listener sits inside an attach-event statement in the form's only method.
      initialize.Statements.Add(new CodeAttachEventStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "button1"), "Click", listener));
      var processor = new CodeObjectProcessor();
      processor.AddProcessor(o => o.UserData.Clear());

      // Processing the unit should clear UserData on every code object, including the nested
      // delegate.
      new JetDesignerCompileUnitPostProcessor(processor).Process(unit);
      Assert.Empty(listener.UserData);
    }
  }

  /// <summary>
  /// A form loaded into the designer's surface, with the services the endpoint adds to a designer.
  /// </summary>
  internal class Designer
  {
    /// <summary>
    /// The control owns the surface, and Surface is its DesignSurface cast to the JetDesignSurface
    /// type.
    /// </summary>
    public readonly WindowsFormsDesignerSurfaceControl Control;
    public readonly JetDesignSurface Surface;
    /// <summary>
    /// Shared by the resource service and the loader, which update it; the flush test expects
    /// Completed.
    /// </summary>
    public readonly ViewableProperty<ExternalDesignerState> State = new ViewableProperty<ExternalDesignerState>();
    /// <summary>
    /// Every update the loader signals, in order, including those with no tree.
    /// </summary>
    public readonly List<DesignerUpdate> Updates = new List<DesignerUpdate>();
    /// <summary>The surface's load errors, as the endpoint reads them when the surface has loaded.</summary>
    public List<System.Exception> LoadErrors;

    /// <summary>
    /// Services go on the manager before the control is created from it. The Loaded handler and the
    /// surface services are added before BuildSurface, so the load can use them and its errors are
    /// captured.
    /// </summary>
    public Designer(CodeCompileUnit unit, JetProjectResourceService projectResources = null)
    {
      // As the endpoint does first: WinForms is loaded, so its types are among the known ones.
      System.Windows.Forms.Application.EnableVisualStyles();
      var logger = Logger.GetLogger("Designer");
      var manager = new DesignSurfaceManager();
      // One resolution service is shared by the manager and the surface's inner type resolution
      // service.
      var typeResolution = new JetTypeResolutionService(new FileSystemPath[0], new Signal<FilePath>(), logger);
      manager.AddService(typeResolution);
      if (projectResources != null)
        manager.AddService(projectResources);
      Control = new WindowsFormsDesignerSurfaceControl(manager);
      Surface = (JetDesignSurface) Control.DesignSurface;
      // Attached before BuildSurface so the load's errors are caught. If Loaded is never raised,
      // LoadErrors stays null.
      Surface.Loaded += (sender, args) => LoadErrors = Surface.LoadErrors.OfType<System.Exception>().ToList();
      Surface.AddService<ITypeResolutionService>(new InnerTypeResolutionService(typeResolution, new string[0], new ViewableProperty<ExternalException>(null), logger));
      Surface.AddService<IResourceService>(new JetResourceService(new Dictionary<CultureInfo, ResourceFile>(), State));
      Surface.AddService<IJetDesignerUnitPostProcessor>(new JetDesignerCompileUnitPostProcessor(new CodeObjectProcessor()));
      Surface.AddService<IMenuCommandService>(new MenuCommandService(Surface));
      var updates = new Signal<DesignerUpdate>();
      updates.Advise(Lifetime.Eternal, Updates.Add);
      // The loader publishes flushes on updates, which feed Updates, and sets State.
      Surface.AddService(new JetDesignerLoader(Surface, updates, State));
      Control.BuildSurface(unit);
    }

    /// <summary>
    /// Component names come from their sites, in ordinal order.
    /// </summary>
    public IEnumerable<string> ComponentNames() =>
      Surface.GetService<IDesignerHost>().Container.Components.Cast<IComponent>().Select(c => c.Site.Name).OrderBy(n => n, System.StringComparer.Ordinal);

    /// <summary>
    /// Writes a whole compile unit as C# with default generator options.
    /// </summary>
    public static string ToCSharp(CodeCompileUnit unit)
    {
      var writer = new StringWriter();
      new Microsoft.CSharp.CSharpCodeProvider().GenerateCodeFromCompileUnit(unit, writer, new System.CodeDom.Compiler.CodeGeneratorOptions());
      return writer.ToString();
    }

    /// <summary>
    /// Writes a single statement as C#; callers Trim the trailing line break.
    /// </summary>
    public static string ToCSharp(CodeStatement statement)
    {
      var writer = new StringWriter();
      new Microsoft.CSharp.CSharpCodeProvider().GenerateCodeFromStatement(statement, writer, new System.CodeDom.Compiler.CodeGeneratorOptions());
      return writer.ToString();
    }
  }
}
