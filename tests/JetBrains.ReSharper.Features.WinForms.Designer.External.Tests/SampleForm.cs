/*
 * Builds with CodeDom the tree the designer tests feed in: a partial Form1 in namespace Demo whose
 * InitializeComponent creates each control, sets its properties, adds it to Controls and finally
 * sets the form's Text. Create assembles the class and namespace, and AddControl appends one
 * control's field and statements.
 */
using System.CodeDom;
using System.Drawing;
using System.Windows.Forms;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Tests
{
  /// <summary>
  /// The designer part of a small form as the IDE sends it: namespace Demo, class Form1 with a button and a label.
  /// </summary>
  public static class SampleForm
  {
    /// <summary>
    /// baseType is written into the tree as a plain type name, and nothing here checks that it
    /// resolves.
    /// </summary>
    public static CodeCompileUnit Create(string baseType = "System.Windows.Forms.Form")
    {
      var form = new CodeTypeDeclaration("Form1") { IsPartial = true };
      form.BaseTypes.Add(new CodeTypeReference(baseType));
      var initialize = new CodeMemberMethod { Name = "InitializeComponent" };
      // The calls run in order, so the statement list holds all of button1's lines before
      // label1's, and the form's Text assignment comes last.
      AddControl(form, initialize, typeof(Button), "button1", "OK", new Point(10, 10));
      AddControl(form, initialize, typeof(Label), "label1", "Hello", new Point(10, 50));
      var self = new CodeThisReferenceExpression();
      initialize.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(self, "Text"), new CodePrimitiveExpression("Form1")));
      form.Members.Add(initialize);
      var ns = new CodeNamespace("Demo");
      ns.Types.Add(form);
      var unit = new CodeCompileUnit();
      unit.Namespaces.Add(ns);
      return unit;
    }

    private static void AddControl(CodeTypeDeclaration form, CodeMemberMethod initialize, System.Type type, string name, string text, Point location)
    {
      form.Members.Add(new CodeMemberField(type, name));
      var field = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), name);
      // Each control gets five statements in this order: creation, Name, Text, Location, then
      // Controls.Add. Name holds the field name, e.g. "button1".
      initialize.Statements.Add(new CodeAssignStatement(field, new CodeObjectCreateExpression(type)));
      initialize.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(field, "Name"), new CodePrimitiveExpression(name)));
      initialize.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(field, "Text"), new CodePrimitiveExpression(text)));
      // Location becomes a new Point built from two int literals, e.g. new Point(10, 50) for
      // label1.
      initialize.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(field, "Location"),
        new CodeObjectCreateExpression(typeof(Point), new CodePrimitiveExpression(location.X), new CodePrimitiveExpression(location.Y))));
      initialize.Statements.Add(new CodeMethodInvokeExpression(
        new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Controls"), "Add", field));
    }
  }
}
