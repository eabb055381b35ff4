/*
 * Drives the designer protocol from the IDE side inside the same process as the designer end. The
 * protocol and model live on a background dispatcher, while ExampleDesignerEndPoint runs on the
 * main thread with the server's port as its connection id. Everything the IDE side sends waits for
 * ProcessInitialized, and every later step is a reaction to the designer's state and update
 * signals. CreateForm and AddControl build the form as CodeDom, and ToCSharp turns the returned
 * unit back into C# text. Main exits with 0 only if a form came back.
 */
using System;
using System.CodeDom;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Impl.SocketWire;
using JetBrains.ReSharper.Features.WinForms.Designer.External;
using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;
using JetBrains.Util;

namespace WinFormsDesigner
{
  /// <summary>
  /// Plays the IDE's end of the designer protocol: it listens on a loopback port, starts the designer's end with that
  /// port as the connection id, sends the environment and one form (a Button and a Label whose text is the first
  /// argument), asks for the code back and prints the state, the errors and the form that comes back.
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      // Without an argument the label text is "Hello".
      var labelText = args.Length > 0 ? args[0] : "Hello";
      var exitCode = 1;
      using (var ide = new LifetimeDefinition())
      {
        var lifetime = ide.Lifetime;
        var scheduler = new SimpleBackgroundThreadDispatcher(lifetime, Logger.GetLogger("IDE"), "IDE");
        var server = new Server(lifetime, scheduler, null, "IDE");
        // Server-kind ids keep entities created on this side apart from those the designer end
        // creates.
        var protocol = new Protocol("IDE", new Serializers(), new Identities(IdKind.Server), scheduler, server, lifetime);
        // The model is created on the scheduler's thread, where the protocol's handlers run.
        scheduler.Queue(() =>
        {
          var model = new WinFormsProcessModel(lifetime, protocol);
          // Nothing is sent until the designer end fires ProcessInitialized, which it does once
          // its dispatcher has started.
          model.ProcessInitialized.Advise(lifetime, () =>
          {
            Console.WriteLine("IDE: the designer process is initialized");
            model.Environment.Value = new WinFormsDesignerEnvironmentModel(new FilePath[0], new ProjectResourceFileInfo[0],
              new FilePath(Directory.GetCurrentDirectory(), false));
            // The form goes as its serialized compile unit, with empty arrays for the other three
            // arguments.
            var designer = new DesignerModel(CreateForm(labelText).Serialize(), new DesignerResourceFile[0], new string[0], new EventHandlerInfo[0]);
            designer.ErrorMessage.Advise(lifetime, error =>
            {
              if (error != null) Console.WriteLine("IDE: error: " + error.Message);
            });
            designer.DesignerState.Advise(lifetime, state =>
            {
              Console.WriteLine("IDE: designer state " + state);
              // A NORMAL state asks for a forced update, which makes the surface flush and send
              // the form back. A FATAL_ERROR state ends the designer process and leaves exitCode
              // at 1.
              if (state == ExternalDesignerState.NORMAL)
                designer.RequestUpdate.Fire(true);
              if (state == ExternalDesignerState.FATAL_ERROR)
                model.ExitProcess.Fire();
            });
            designer.UpdateDesignerInfo.Advise(lifetime, update =>
            {
              Console.WriteLine("IDE: the form that came back:");
              Console.WriteLine(ToCSharp(update.DesignerTree.TryGetCompileUnit()));
              // exitCode is set before ExitProcess fires, because firing it ends the designer's
              // message loop that Main is waiting on.
              exitCode = 0;
              model.ExitProcess.Fire();
            });
            // Putting the designer under key 1 delivers it to the other end, so this comes after
            // every handler is advised and none of its changes are missed. The same key appears in
            // the window title, "Designer 1".
            model.ActiveDesigners[1] = designer;
          });
        });

        Console.WriteLine("IDE: listening on port " + server.Port);
        // Main returns exitCode only after Start returns, that is, after the designer end has
        // stopped.
        new ExampleDesignerEndPoint().Start(server.Port.ToString(), "");
      }
      return exitCode;
    }

    /// <summary>
    /// The designer part of Demo.Form1 as the IDE sends it: fields and InitializeComponent.
    /// </summary>
    private static CodeCompileUnit CreateForm(string labelText)
    {
      var form = new CodeTypeDeclaration("Form1") { IsPartial = true };
      form.BaseTypes.Add(new CodeTypeReference(typeof(Form)));
      var initialize = new CodeMemberMethod { Name = "InitializeComponent" };
      var self = new CodeThisReferenceExpression();
      AddControl(form, initialize, typeof(Button), "button1", "OK", 10);
      AddControl(form, initialize, typeof(Label), "label1", labelText, 50);
      initialize.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(self, "Text"), new CodePrimitiveExpression("Form1")));
      form.Members.Add(initialize);
      var ns = new CodeNamespace("Demo");
      ns.Types.Add(form);
      var unit = new CodeCompileUnit();
      unit.Namespaces.Add(ns);
      return unit;
    }

    /// <summary>
    /// Emits, in order: the field, its creation, Name, Text, Location (10, top) and
    /// this.Controls.Add. For the label that runs from this.label1 = new Label() to
    /// this.Controls.Add(this.label1).
    /// </summary>
    private static void AddControl(CodeTypeDeclaration form, CodeMemberMethod initialize, Type type, string name, string text, int top)
    {
      form.Members.Add(new CodeMemberField(type, name));
      var field = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), name);
      initialize.Statements.Add(new CodeAssignStatement(field, new CodeObjectCreateExpression(type)));
      initialize.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(field, "Name"), new CodePrimitiveExpression(name)));
      initialize.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(field, "Text"), new CodePrimitiveExpression(text)));
      initialize.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(field, "Location"),
        new CodeObjectCreateExpression(typeof(Point), new CodePrimitiveExpression(10), new CodePrimitiveExpression(top))));
      initialize.Statements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Controls"), "Add", field));
    }

    /// <summary>
    /// Renders the unit with the C# code generator using default options.
    /// </summary>
    private static string ToCSharp(CodeCompileUnit unit)
    {
      var writer = new StringWriter();
      new Microsoft.CSharp.CSharpCodeProvider().GenerateCodeFromCompileUnit(unit, writer, new System.CodeDom.Compiler.CodeGeneratorOptions());
      return writer.ToString();
    }
  }
}
